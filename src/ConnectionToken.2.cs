using System;
using System.Security;

namespace Melnovo.Connect.Sdk.Authentication
{
    /// <summary>
    /// Generic auth model to hold AccessToken and RefreshToken
    /// </summary>
    public class ConnectionToken
    {
        public ConnectionToken()
        {
            ExpiresAt = DateTime.Now;
        }

        /// <summary>
        /// Access Token, used to authorize a request to some protected resource
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Identity Token, describes the session as it pertains to a user identity
        /// </summary>
        public string IdentityToken { get; set; }

        /// <summary>
        /// Refresh token used to get a new access token after expiry
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Timestamp for expiry
        /// </summary>
        public DateTime ExpiresAt { get; set; }
    }
}
