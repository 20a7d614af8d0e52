using Melnovo.Connect.Sdk.Core;
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public abstract class BaseUserConnection : BaseConnection, IUserConnection, IRestorableConnection
    {
        protected const string InvalidGrantError = "invalid_grant";
        protected const string UnauthorizedError = "unauthorized";
        private readonly AuthenticationOptions _options;
        private readonly HttpClient _httpClient;
        private readonly IConnectionTokenCache _tokenCache;
        private readonly OidcProtocolHandler _oidcProtocolHandler;
        private readonly IRefreshTokenStorage _refreshTokenStorage;

        /// <summary>
        /// Access to the <see cref="IConnectionTokenCache"/>
        /// </summary>
        protected IConnectionTokenCache TokenCache => _tokenCache;

        /// <summary>
        /// Access to the <see cref="AuthenticationOptions"/>
        /// </summary>
        protected AuthenticationOptions Options => _options;

        /// <summary>
        /// Access to the <see cref="HttpClient"/>
        /// </summary>
        protected HttpClient HttpClient => _httpClient;

        /// <summary>
        /// Access to the <see cref="OidcProtocolHandler"/>
        /// </summary>
        protected OidcProtocolHandler OidcProtocolHandler => _oidcProtocolHandler;

        protected BaseUserConnection(AuthenticationOptions options, HttpClient httpClient,
            IConnectionTokenCache tokenCache, IRefreshTokenStorage refreshTokenStorage)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _tokenCache = tokenCache ?? throw new ArgumentNullException(nameof(tokenCache));
            _oidcProtocolHandler = new OidcProtocolHandler(_httpClient);
            _refreshTokenStorage = refreshTokenStorage ?? throw new ArgumentNullException(nameof(refreshTokenStorage));
            ValidateOptions(options);
        }

        /// <summary>
        /// Gets a Uri to log out of MELNOVO Connect and automatically redirect back to your application
        /// </summary>
        /// <param name="confirm">
        /// If <paramref name="confirm"/> is false then the user will not be prompted to confirm logout
        /// and the ID Token will be added to the Uri, provided they have an ID Token.
        /// If <paramref name="confirm"/> is true then the user will be prompted to confirm logout and the ID Token will
        /// not be added to the Uri.
        /// </param>
        /// <returns></returns>
        public async Task<Uri> GetEndSessionUrlAsync(bool confirm)
        {
            var disco = await OidcProtocolHandler.GetDiscoveryDocumentAsync(Options.Authority, Options.ValidateEndpointsInDisoveryDocument);
            var connectionDetails = TokenCache.Get();
            var endSessionEndpoint = string.IsNullOrWhiteSpace(disco.EndSessionEndpoint)
                ? UriHelper.AppendPathSegment(Options.Authority, Options.EndSessionPath)
                : disco.EndSessionEndpoint;

            if (confirm || connectionDetails == null || string.IsNullOrWhiteSpace(connectionDetails.IdentityToken))
            {
                return new Uri(endSessionEndpoint);
            }
            return new Uri(string.Format(
                CultureInfo.InvariantCulture,
                "{0}?id_token_hint={1}",
                endSessionEndpoint,
                TokenCache.Get().IdentityToken));
        }

        /// <summary>
        /// Gets a Uri to log out of MELNOVO Connect and automatically redirect back to your application.
        /// If the user has an ID Token they will not be prompted to confirm logout.
        /// </summary>
        /// <returns></returns>
        public async Task<Uri> GetEndSessionUrlAsync()
        {
            return await GetEndSessionUrlAsync(false);
        }

        public async Task<ClaimsPrincipal> GetUserAsync()
        {
            var disco = await OidcProtocolHandler.GetDiscoveryDocumentAsync(Options.Authority, Options.ValidateEndpointsInDisoveryDocument);
            var accessToken = await GetAccessTokenAsync();
            using var request = new UserInfoRequest
            {
                Address = disco.UserInfoEndpoint,
                Token = accessToken
            };
            var response = await OidcProtocolHandler.GetUserInfoAsync(request);
            return new ClaimsPrincipal(new ClaimsIdentity(response.Claims, "OIDC", "email", "role"));
        }

        public async Task StoreAsync()
        {
            var currentToken = TokenCache.Get();
            if (currentToken == null || string.IsNullOrWhiteSpace(currentToken.RefreshToken))
            {
                return;
            }
            await _refreshTokenStorage.SaveAsync(new RefreshTokenStorageValue
            {
                RefreshToken = currentToken.RefreshToken,
                AccessToken = currentToken.AccessToken
            });
        }

        public virtual async Task LogoutAsync()
        {
            await _refreshTokenStorage.DeleteAsync();
            TokenCache.Set(null);
        }

        public ConnectionToken GetCurrentConnectionDetails() => TokenCache.Get();

        protected static bool IncludesConnectContextClaims(JwtSecurityToken jwt)
        {
            if (jwt == null)
            {
                return false;
            }
            var claims = jwt.Claims ?? new List<Claim>();
            return claims.Any(x => x.Type.StartsWith("https://connect.melnovo.com/claims/", StringComparison.OrdinalIgnoreCase));
        }

        protected static bool IsErrorResponse(TokenResponse response, string error)
        {
            if (response == null)
            {
                return false;
            }
            if (response.Error != null && response.Error.Equals(error, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (response.Json.HasValue && response.Json.Value.TryGetProperty("error", out var jsonValue))
            {
                return jsonValue.ToString().Equals(error, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        private static void ValidateOptions(AuthenticationOptions options)
        {
            if (string.IsNullOrWhiteSpace(options.Authority))
            {
                throw new ArgumentException(nameof(options.Authority));
            }

            if (string.IsNullOrWhiteSpace(options.ClientId))
            {
                throw new ArgumentException(nameof(options.ClientId));
            }
        }
    }
}
