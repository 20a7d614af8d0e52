/*
 * Creates a public RSA JSON Web Key from a fresh ephemeral 2048-bit key pair, and encodes any JWK
 * as base64url over its UTF-8 JSON serialization.
 */
using Melnovo.Connect.Sdk.Core;
using IdentityModel;
using IdentityModel.Jwk;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;

namespace Melnovo.Connect.Sdk.Authentication
{
    [ExcludeFromCodeCoverage]
    public static class JsonWebKeyExtensions
    {
        public static JsonWebKey Create()
        {
            var rsaKeySize = 2048;
            var cspParameters = new CspParameters();
            // CreateEphemeralKey keeps the generated key out of the CSP key store.
            cspParameters.Flags = CspProviderFlags.CreateEphemeralKey;
            cspParameters.KeyNumber = (int)KeyNumber.Signature;
            using (var rsa = new RSACryptoServiceProvider(rsaKeySize, cspParameters))
            {
                // Passing false exports only the public modulus and exponent, so the returned JWK
                // carries no private key and the private half is discarded with the provider.
                var rsaParams = rsa.ExportParameters(false);
                var n = Base64Url.Encode(rsaParams.Modulus);
                var e = Base64Url.Encode(rsaParams.Exponent);
                return new JsonWebKey
                {
                    N = n,
                    E = e,
                    Kid = CryptoRandom.CreateUniqueId(32),
                    Kty = "RSA",
                    Alg = "RS256",
                };
            }
        }

        public static string ToKey(this JsonWebKey jwk)
        {
            return Base64Url.Encode(Encoding.UTF8.GetBytes(ConnectJsonConvert.SerializeObject(jwk)));
        }
    }
}
