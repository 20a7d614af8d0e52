/*
 * Shared base for connections that act for a signed-in user. It checks the options, reads the OIDC
 * discovery document for the configured authority, and builds sign-out links and the user's claims
 * from it. Tokens live in the injected cache. StoreAsync copies the cached refresh and access
 * tokens to refresh-token storage, and LogoutAsync clears both. Subclasses supply
 * GetAccessTokenAsync and use the protected helpers to test token responses for given error codes
 * and for platform context claims.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Melnovo.Connect.Sdk.Core;
using IdentityModel.Client;
using JwtSecurityToken = System.IdentityModel.Tokens.Jwt.JwtSecurityToken;

namespace Melnovo.Connect.Sdk.Authentication
{
    public abstract class BaseUserConnection : BaseConnection, IUserConnection
    {
        /// <summary>
        /// OAuth error codes that subclasses compare against token responses through
        /// IsErrorResponse.
        /// </summary>
        protected const string InvalidGrantError = "invalid_grant";
        protected const string UnauthorizedError = "unauthorized";

        private readonly AuthenticationOptions _options;
        private readonly HttpClient _httpClient;
        private readonly IConnectionTokenCache _tokenCache;
        private readonly OidcProtocolHandler _oidcProtocolHandler;
        private readonly IRefreshTokenStorage _refreshTokenStorage;

        protected IConnectionTokenCache TokenCache => _tokenCache;
        protected AuthenticationOptions Options => _options;
        protected HttpClient HttpClient => _httpClient;
        protected OidcProtocolHandler OidcProtocolHandler => _oidcProtocolHandler;

        protected BaseUserConnection(AuthenticationOptions options, HttpClient httpClient, IConnectionTokenCache tokenCache, IRefreshTokenStorage refreshTokenStorage)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _tokenCache = tokenCache ?? throw new ArgumentNullException(nameof(tokenCache));
            // The protocol handler sends its requests through the same HttpClient the connection
            // was given.
            _oidcProtocolHandler = new OidcProtocolHandler(_httpClient);
            _refreshTokenStorage = refreshTokenStorage ?? throw new ArgumentNullException(nameof(refreshTokenStorage));
            // Runs after every field is assigned, so a blank Authority or ClientId throws an
            // ArgumentException whose message is the property name.
            ValidateOptions(options);
        }

        private static void ValidateOptions(AuthenticationOptions options)
        {
            if (string.IsNullOrWhiteSpace(options.Authority)) throw new ArgumentException(nameof(options.Authority));
            if (string.IsNullOrWhiteSpace(options.ClientId)) throw new ArgumentException(nameof(options.ClientId));
        }

        public async Task<Uri> GetEndSessionUrlAsync(bool confirm)
        {
            // Discovery is fetched on every call, and OidcProtocolHandler throws
            // OidcProtocolException if the fetch fails.
            var discoResponse = await OidcProtocolHandler.GetDiscoveryDocumentAsync(Options.Authority, Options.ValidateEndpointsInDisoveryDocument);
            var connectionToken = TokenCache.Get();

            // Use discovery document endpoint if available, otherwise fall back to manual construction
            var endSessionUrl = string.IsNullOrWhiteSpace(discoResponse.EndSessionEndpoint)
                ? UriHelper.AppendPathSegment(Options.Authority, Options.EndSessionPath)
                : discoResponse.EndSessionEndpoint;

            // No hint is added when confirm is true or no identity token is cached, so the
            // provider gets the bare sign-out URL. For example, confirm false with a cached
            // identity token gives the endpoint followed by ?id_token_hint= and that token.
            if (confirm || connectionToken == null || string.IsNullOrWhiteSpace(connectionToken.IdentityToken))
                return new Uri(endSessionUrl);

            return new Uri($"{endSessionUrl}?id_token_hint={connectionToken.IdentityToken}");
        }

        /// <summary>
        /// Same as passing false, so a hint is added whenever an identity token is cached.
        /// </summary>
        public async Task<Uri> GetEndSessionUrlAsync()
        {
            return await GetEndSessionUrlAsync(false);
        }

        public async Task<ClaimsPrincipal> GetUserAsync()
        {
            var disco = await OidcProtocolHandler.GetDiscoveryDocumentAsync(Options.Authority, Options.ValidateEndpointsInDisoveryDocument);
            // This is the subclass's GetAccessTokenAsync, so it may renew the token or throw
            // before the userinfo call is made.
            var token = await GetAccessTokenAsync();

            using var request = new UserInfoRequest { Address = disco.UserInfoEndpoint, Token = token };
            var response = await OidcProtocolHandler.GetUserInfoAsync(request);
            // The claims come from the userinfo response. The identity's Name reads the email
            // claim, IsInRole reads the role claim, and the authentication type is OIDC.
            return new ClaimsPrincipal(new ClaimsIdentity(response.Claims, "OIDC", "email", "role"));
        }
        public async Task StoreAsync()
        {
            var connectionToken = TokenCache.Get();
            // Nothing is saved when no token is cached or it has no refresh token, so any value
            // stored earlier stays as it was.
            if (connectionToken == null || string.IsNullOrWhiteSpace(connectionToken.RefreshToken))
                return;

            await _refreshTokenStorage.SaveAsync(new RefreshTokenStorageValue { RefreshToken = connectionToken.RefreshToken, AccessToken = connectionToken.AccessToken });
        }

        public virtual async Task LogoutAsync()
        {
            // Storage is deleted before the cache is cleared. With DefaultConnectionTokenCache,
            // Set(null) disposes and removes the default entry.
            await _refreshTokenStorage.DeleteAsync();
            TokenCache.Set(null);
        }

        public ConnectionToken GetCurrentConnectionDetails()
        {
            // With the default cache this is a fresh plain copy of the stored token, or null when
            // nothing is cached.
            return TokenCache.Get();
        }

        protected static bool IncludesConnectContextClaims(JwtSecurityToken jwt)
        {
            if (jwt == null) return false;

            // True when any claim type starts with the platform claims prefix, compared ignoring
            // case. A token with no claims gives false.
            return (jwt.Claims ?? new System.Collections.Generic.List<Claim>()).Any(x => x.Type.StartsWith("https://connect.melnovo.com/claims/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Matches the parsed Error first, then falls back to the raw JSON error property, both
        /// ignoring case. For example, a null Error with JSON error INVALID_GRANT still matches
        /// invalid_grant. A null response, or no match in either place, gives false.
        /// </summary>
        protected static bool IsErrorResponse(TokenResponse response, string error)
        {
            if (response == null) return false;
            if (response.Error == null || !response.Error.Equals(error, StringComparison.OrdinalIgnoreCase))
            {
                if (response.Json != null && response.Json.HasValue)
                    return response.Json.Value.TryGetProperty("error", out JsonElement jsonError) && jsonError.ToString().Equals(error, StringComparison.OrdinalIgnoreCase);

                return false;
            }
            return true;
        }
    }
}
