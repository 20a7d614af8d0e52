/*
 * Turns a token endpoint response into a ConnectionToken, working out the expiry from the local
 * clock.
 */
using System;
using IdentityModel.Client;

namespace Melnovo.Connect.Sdk.Authentication
{

    internal static class ConnectionTokenFactory
    {

        public static ConnectionToken Create(TokenResponse tokenResponse, string previousRefreshToken)
        {
            return new ConnectionToken
            {
                AccessToken = tokenResponse.AccessToken,
                RefreshToken = string.IsNullOrWhiteSpace(tokenResponse.RefreshToken) ? previousRefreshToken : tokenResponse.RefreshToken,
                IdentityToken = tokenResponse.IdentityToken,
                ExpiresAt = DateTime.Now.AddSeconds(tokenResponse.ExpiresIn),
            };
        }

    }
}
