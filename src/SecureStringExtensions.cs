/*
 * Converts between plain strings and SecureString through a per-thread NetworkCredential, and uses
 * that to map ConnectionToken to ConnectionTokenSecure and back. Each thread lazily creates its
 * own converter, so threads never share one instance. A null input gives a null result at every
 * level.
 */
using System;
using System.Net;
using System.Security;

namespace Melnovo.Connect.Sdk.Authentication
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Need to solve intermittent deadlock when more than 1 thread accesses the Converter.
        /// Uses a a per thread Singletons for each thread.
        /// </summary>
        /// <see cref="https://stackoverflow.com/questions/23605494/networkcredentials-getting-a-strange-fault-every-time"/>
        /// <see cref="https://github.com/dotnet/runtime/issues/35006"/>

        [ThreadStatic]
        private static NetworkCredential _converter;

        /// <summary>
        /// Creates the converter the first time each thread asks for it. ThreadStatic fields start
        /// null on every thread, so an inline initializer would run for only one thread.
        /// </summary>
        private static NetworkCredential Converter
        {
            get
            {
                if (_converter == null)
                {
                    _converter = new NetworkCredential();
                }
                return _converter;
            }
        }

        /// <summary>
        /// Gets the insecure string of a secure string
        /// </summary>
        /// <param name="str">SecureString to get the insecure string from.</param>
        /// <returns>Insecure string.</returns>
        public static string ToInsecureString(this SecureString str)
        {
            // Ensure the thing is not null
            if (str == null) return null;

            // Build the string on memory
            Converter.SecurePassword = str;
            // Assigning SecurePassword and then reading Password yields the plain-text form
            // through the credential.
            return Converter.Password;
        }

        /// <summary>
        /// Produces a secure string from a insecure string.
        /// </summary>
        /// <param name="str">String to convert to a SecureString.</param>
        /// <returns>Secure string</returns>
        public static SecureString ToSecureString(this string str)
        {
            // Ensure we do not are not trying to convert a null string
            if (str == null) return null;

            // Add the string to the Converter's memory
            Converter.Password = str;
            // Retrieve the password from memory in a secure string.
            return Converter.SecurePassword;
        }

        /// <summary>
        /// Each field is converted on its own, so a null token field stays null, and ExpiresAt is
        /// copied unchanged.
        /// </summary>
        public static ConnectionTokenSecure ToConnectionTokenSecure(this ConnectionToken source)
        {
            if (source != null)
            {
                return new ConnectionTokenSecure
                {
                    AccessToken = ToSecureString(source.AccessToken),
                    IdentityToken = ToSecureString(source.IdentityToken),
                    RefreshToken = ToSecureString(source.RefreshToken),
                    ExpiresAt = source.ExpiresAt
                };
            }

            return null;
        }


        /// <summary>
        /// Inverse of ToConnectionTokenSecure, returning a new plain ConnectionToken on every call.
        /// </summary>
        public static ConnectionToken ToConnectionToken(this ConnectionTokenSecure source)
        {
            if (source != null)
            {
                return new ConnectionToken
                {
                    AccessToken = ToInsecureString(source.AccessToken),
                    IdentityToken = ToInsecureString(source.IdentityToken),
                    RefreshToken = ToInsecureString(source.RefreshToken),
                    ExpiresAt = source.ExpiresAt
                };
            }

            return null;
        }
    }
}
