/*
 * Turns an OIDC token response into a ConnectionToken whose expiry is the current local time plus
 * ExpiresIn seconds.
 */
using IdentityModel.Client;

namespace Melnovo.Connect.Sdk.Authentication
{
    internal static class ConnectionTokenFactory
    {
        public static ConnectionToken Create(TokenResponse tokenResponse, string previousRefreshToken)
        {
            // A blank refresh token in the response keeps previousRefreshToken, so a refresh that
            // returns none keeps the existing one; e.g. ExpiresIn 3600 gives ExpiresAt one hour
            // from now.
            return new ConnectionToken
            {
                AccessToken = tokenResponse.AccessToken,
                RefreshToken = string.IsNullOrWhiteSpace(tokenResponse.RefreshToken) ? previousRefreshToken : tokenResponse.RefreshToken,
                IdentityToken = tokenResponse.IdentityToken,
                ExpiresAt = System.DateTime.Now.AddSeconds(tokenResponse.ExpiresIn),
            };
        }
    }
}
