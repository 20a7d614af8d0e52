/*
 * User connection that returns the cached access token and renews it through the refresh-token
 * grant when it is missing or near expiry. The first time the cache is found invalid, tokens are
 * loaded once from refresh-token storage into the cache. After that, the cached refresh token is
 * sent to the token endpoint named in discovery, and the new tokens replace the cached ones. A
 * static semaphore lets only one caller in the process renew at a time, and the cache is checked
 * again once the semaphore is held.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Melnovo.Connect.Sdk.Core;
using IdentityModel.Client;

using JwtSecurityToken = System.IdentityModel.Tokens.Jwt.JwtSecurityToken;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class RefreshTokenConnection : BaseUserConnection
    {
        /// <summary>
        /// Static, so one semaphore is shared by every instance in the process rather than one per
        /// connection.
        /// </summary>
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        private readonly IRefreshTokenStorage _refreshTokenStorage;
        /// <summary>
        /// Set after the load even when storage returns nothing, so storage is read at most once
        /// per instance unless the load throws.
        /// </summary>
        private bool _loadedFromStorage;

        public RefreshTokenConnection(AuthenticationOptions options, HttpClient httpClient, IRefreshTokenStorage refreshTokenStorage, IConnectionTokenCache tokenCache)
            : base(options, httpClient, tokenCache, refreshTokenStorage)
        {
            _refreshTokenStorage = refreshTokenStorage;
        }

        public override async Task<string> GetAccessTokenAsync()
        {
            // Fast path without the semaphore while the cached token is still before its deadline.
            if (!TokenCache.Valid())
            {
                await semaphoreSlim.WaitAsync();
                try
                {
                    if (!_loadedFromStorage)
                    {
                        var storageValue = await _refreshTokenStorage.LoadAsync();
                        _loadedFromStorage = true;
                        if (storageValue != null)
                        {
                            // The loaded pair has no expiry, so ExpiresAt defaults to now and the
                            // default cache treats it as invalid. This forces the refresh below,
                            // which sends the stored access token as previous_token.
                            TokenCache.Set(new ConnectionToken { RefreshToken = storageValue.RefreshToken, AccessToken = storageValue.AccessToken });
                        }
                    }

                    if (!TokenCache.Initialized())
                    {
                        throw new RefreshTokenException("No token in the cache.");
                    }

                    // Checked again under the semaphore, so a caller that waited while another
                    // caller renewed the token reuses the new token instead of refreshing again.
                    if (!TokenCache.Valid())
                    {
                        var cachedToken = TokenCache.Get();
                        if (string.IsNullOrWhiteSpace(cachedToken.RefreshToken))
                        {
                            throw new RefreshTokenException("Cached token invalid");
                        }

                        var disco = await OidcProtocolHandler.GetDiscoveryDocumentAsync(Options.Authority, Options.ValidateEndpointsInDisoveryDocument);

                        // Client credentials go in the POST body and the scopes are joined with
                        // spaces, so the default list gives ac_am. The old access token is sent as
                        // previous_token only when one is cached.
                        using var request = new RefreshTokenRequest
                        {
                            Address = disco.TokenEndpoint,
                            ClientId = Options.ClientId,
                            ClientSecret = Options.ClientSecret,
                            Scope = string.Join(" ", Options.Scopes),
                            RefreshToken = cachedToken.RefreshToken,
                            ClientCredentialStyle = IdentityModel.Client.ClientCredentialStyle.PostBody,
                            Parameters = !string.IsNullOrWhiteSpace(cachedToken.AccessToken) ? new Parameters { { "previous_token", cachedToken.AccessToken } } : null
                        };

                        // Sent directly rather than through OidcProtocolHandler, so the error code
                        // can be inspected here before any exception is built.
                        var response = await HttpClient.RequestRefreshTokenAsync(request);

                        if (response.IsError)
                        {
                            // invalid_grant or unauthorized means the refresh token can no longer
                            // be used. Any other error becomes an OidcProtocolException with the
                            // HTTP reason, the status and the response body.
                            if (IsErrorResponse(response, InvalidGrantError) || IsErrorResponse(response, UnauthorizedError))
                            {
                                throw new RefreshTokenException("Refresh token has expired");
                            }

                            var errorReason = response.HttpResponse?.Content != null
                                ? await response.HttpResponse.Content.ReadAsStringAsync()
                                : "No error details available (HTTP response content is null)";
                            throw new OidcProtocolException(response.HttpErrorReason,
                                new Exception(errorReason),
                                response.HttpStatusCode);
                        }

                        //The Connect SDK requires all connect contexts to be included in the response.  Without these claims we refuse to extend token.
                        if (Options.ValidateMissingContextClaims && response.AccessToken.IsJwt(out var jwt) && !IncludesConnectContextClaims(jwt))
                        {
                            // Raised only when the option is on, IsJwt succeeds and no claim type
                            // starts with the platform prefix. The old cached token then stays in
                            // place.
                            throw new MissingConnectClaimsException();
                        }

                        // Passes the old refresh token so it is kept when the response omits a new
                        // one. Set disposes the previous entry.
                        TokenCache.Set(ConnectionTokenFactory.Create(response, cachedToken.RefreshToken));
                    }
                }
                finally
                {
                    // Released in finally, so a thrown exception never leaves other callers
                    // waiting forever.
                    semaphoreSlim.Release();
                }
            }

            // Reads the cache again after any renewal. With the default cache, each read builds a
            // new plain copy.
            return TokenCache.Get().AccessToken;
        }
    }
}
