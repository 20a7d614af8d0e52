/*
 * Holds the access, identity and refresh tokens together with their local expiry time, which
 * defaults to the moment of construction.
 */
using System;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class ConnectionToken
    {
        public ConnectionToken()
        {
            ExpiresAt = DateTime.Now;
        }

        public string AccessToken { get; set; }
        public string IdentityToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
}
