using Melnovo.Connect.Sdk.Core;
using IdentityModel.Client;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class RefreshTokenConnection : BaseUserConnection
    {
        private readonly IRefreshTokenStorage _refreshTokenStorage;
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        private bool _loadedFromStorage;

        /// <summary>
        /// Create a <see cref="RefreshTokenConnection"/> instance
        /// </summary>
        /// <param name="options">
        /// The configuration options for the connection - must be the same
        /// as the options used when logging in.
        /// </param>
        /// <param name="httpClient">
        /// <para>
        /// <see cref="HttpClient"/> used for HTTP calls related to auth requests.
        /// It is recommended to use a singleton instance of <see cref="HttpClient"/>
        /// as per Microsoft's guidelines https://aka.ms/httpclientguidelines
        /// </para>
        /// <para>
        /// If your application needs certain policies for HTTP calls configured
        /// then you can pass in a singleton instance of <see cref="HttpClient"/> with
        /// the policies preconfigured. If you do so you must also ensure the headers for the <see cref="HttpClient"/>
        /// do not expire, doing so will cause key Melnovo Connect SDK functionality to stop working.
        /// </para>
        /// </param>
        /// <param name="refreshTokenStorage">
        /// Handler for loading and storing the refresh token.
        /// The default implementation is the <see cref="DefaultRefreshTokenStorage"/>.
        /// </param>
        /// <param name="tokenCache">
        /// Stores the Connection details received as part of the auth flow in a secure location.
        /// </param>
        public RefreshTokenConnection(
            AuthenticationOptions options,
            HttpClient httpClient,
            IRefreshTokenStorage refreshTokenStorage,
            IConnectionTokenCache tokenCache)
            : base(options, httpClient, tokenCache, refreshTokenStorage)
        {
            _refreshTokenStorage = refreshTokenStorage;
        }

        /// <summary>
        /// Gets an access token for the solution specified in the <see cref="AuthenticationOptions"/>
        /// when this object was instantiated.
        /// It will check for a cached access token and return it if not expired, otherwise it will
        /// retrieve a new access token from the Melnovo Connect authorization server.
        /// </summary>
        public override async Task<string> GetAccessTokenAsync()
        {
            if (TokenCache.Valid())
            {
                return TokenCache.Get().AccessToken;
            }

            await semaphoreSlim.WaitAsync();

            try
            {
                if (!_loadedFromStorage)
                {
                    var storedRefreshToken = await _refreshTokenStorage.LoadAsync();
                    _loadedFromStorage = true;
                    if (storedRefreshToken != null)
                    {
                        TokenCache.Set(new ConnectionToken
                        {
                            RefreshToken = storedRefreshToken.RefreshToken,
                            AccessToken = storedRefreshToken.AccessToken
                        });
                    }
                }

                if (!TokenCache.Initialized())
                {
                    throw new RefreshTokenException("No token in the cache.");
                }

                if (TokenCache.Valid())
                {
                    return TokenCache.Get().AccessToken;
                }

                var cachedToken = TokenCache.Get();
                if (string.IsNullOrWhiteSpace(cachedToken.RefreshToken))
                {
                    throw new RefreshTokenException("Cached token invalid");
                }

                var disco = await OidcProtocolHandler.GetDiscoveryDocumentAsync(Options.Authority, Options.ValidateEndpointsInDisoveryDocument);
                using var request = new RefreshTokenRequest
                {
                    Address = disco.TokenEndpoint,
                    ClientId = Options.ClientId,
                    ClientSecret = Options.ClientSecret,
                    Scope = string.Join(" ", Options.Scopes),
                    RefreshToken = cachedToken.RefreshToken,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    Parameters = string.IsNullOrWhiteSpace(cachedToken.AccessToken)
                    ? null
                    : new Parameters { { "previous_token", cachedToken.AccessToken } }
                };

                var response = await HttpClient.RequestRefreshTokenAsync(request);
                if (response.IsError)
                {
                    if (IsErrorResponse(response, InvalidGrantError) || IsErrorResponse(response, UnauthorizedError))
                    {
                        throw new RefreshTokenException("Refresh token has expired");
                    }
                    throw new OidcProtocolException(response.HttpErrorReason, response.HttpStatusCode);
                }

                if (Options.ValidateMissingContextClaims && response.AccessToken.IsJwt(out JwtSecurityToken jwt))
                {
                    if (!IncludesConnectContextClaims(jwt))
                    {
                        throw new MissingConnectClaimsException();
                    }
                }

                TokenCache.Set(ConnectionTokenFactory.Create(response, cachedToken.RefreshToken));
            }
            finally
            {
                semaphoreSlim.Release();
            }

            return TokenCache.Get().AccessToken;
        }
    }
}
