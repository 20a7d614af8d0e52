/*
 * Creates public RSA JSON Web Keys and encodes a key as a compact string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using IdentityModel;
using IdentityModel.Jwk;
using System.Text.Json;
using System.Text.Json.Serialization;
using Melnovo.Connect.Sdk.Core;

namespace Melnovo.Connect.Sdk.Authentication
{
    [ExcludeFromCodeCoverage]
    public static class JsonWebKeyExtensions
    {
        /// <summary>
        /// Generates a new 2048-bit RSA pair and exports only the public modulus and exponent as
        /// base64url. It tags them with a random 32-byte base64url key id and RS256. The private
        /// half is never exported and goes away when the RSA instance is disposed.
        /// </summary>
        public static JsonWebKey Create()
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.KeySize = 2048;

                // Export the public key parameters
                var parameters = rsa.ExportParameters(false);
                string modulus = Base64Url.Encode(parameters.Modulus);
                string exponent = Base64Url.Encode(parameters.Exponent);

                // Create a JSON Web Key with the public key
                return new JsonWebKey
                {
                    N = modulus,
                    E = exponent,
                    Kid = CryptoRandom.CreateUniqueId(32, CryptoRandom.OutputFormat.Base64Url),
                    Kty = "RSA",
                    Alg = "RS256",
                };
            }
        }

        /// <summary>
        /// Serializes the key to JSON with ConnectJsonConvert, then base64url-encodes the UTF-8
        /// bytes, so the result can travel in URLs and headers unescaped.
        /// </summary>
        public static string ToKey(this JsonWebKey jwk)
        {
            return Base64Url.Encode(Encoding.UTF8.GetBytes(ConnectJsonConvert.SerializeObject(jwk)));
        }
    }
}
