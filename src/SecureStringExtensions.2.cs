/*
 * Converts between plain strings and SecureString through a NetworkCredential, whose Password and
 * SecurePassword properties do the conversion, and maps ConnectionToken to and from
 * ConnectionTokenSecure field by field. Null inputs give null outputs at every level.
 */
using System;
using System.Net;
using System.Security;

namespace Melnovo.Connect.Sdk.Authentication
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// ThreadStatic gives each thread its own converter, so calls on different threads do not
        /// overwrite each other's value between the set and the read.
        /// </summary>
        [ThreadStatic]
        private static NetworkCredential _converter;

        private static NetworkCredential Converter
        {
            get
            {
                // Created lazily because a ThreadStatic field initializer would run only on the
                // first thread that touches the class.
                if (_converter == null)
                {
                    _converter = new NetworkCredential();
                }

                return _converter;
            }
        }

        public static string ToInsecureString(this SecureString str)
        {
            if (str == null)
            {
                return null;
            }

            Converter.SecurePassword = str;
            return Converter.Password;
        }

        public static SecureString ToSecureString(this string str)
        {
            if (str == null)
            {
                return null;
            }

            Converter.Password = str;
            return Converter.SecurePassword;
        }

        /// <summary>
        /// Each token string is converted separately, so a null token stays null in the secure copy
        /// while the others are still converted.
        /// </summary>
        public static ConnectionTokenSecure ToConnectionTokenSecure(this ConnectionToken source)
        {
            if (source != null)
            {
                return new ConnectionTokenSecure
                {
                    AccessToken = source.AccessToken.ToSecureString(),
                    IdentityToken = source.IdentityToken.ToSecureString(),
                    RefreshToken = source.RefreshToken.ToSecureString(),
                    ExpiresAt = source.ExpiresAt
                };
            }

            return null;
        }

        public static ConnectionToken ToConnectionToken(this ConnectionTokenSecure source)
        {
            if (source != null)
            {
                return new ConnectionToken
                {
                    AccessToken = source.AccessToken.ToInsecureString(),
                    IdentityToken = source.IdentityToken.ToInsecureString(),
                    RefreshToken = source.RefreshToken.ToInsecureString(),
                    ExpiresAt = source.ExpiresAt
                };
            }

            return null;
        }
    }
}
