/*
 * Gets client-credentials access tokens for one client, one per audience key, and caches them in
 * an IServiceConnectionTokenCache until its validity check fails. A null or "Default" id uses
 * Audience and Scopes from the options; any other id must appear in AdditionalAudiences and takes
 * its scopes from AdditionalScopes, or none. On a cache miss the discovery document supplies the
 * token endpoint, the token is requested with credentials in the post body, and the result is
 * cached under the audience id before being read back.
 */
using Melnovo.Connect.Sdk.Core;
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class ServiceToServiceConnection : IServiceToServiceConnection
    {
        /// <summary>
        /// Static, so one lock is shared by every instance in the process and token fetches for all
        /// clients and audiences run one at a time.
        /// </summary>
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        private readonly IServiceConnectionTokenCache _tokenCache;
        private readonly OidcProtocolHandler _oidcProtocolHandler;
        private readonly IConnectLogger _logger;
        private readonly AuthenticationOptions _options;

        public ServiceToServiceConnection(
            AuthenticationOptions options,
            HttpClient httpClient,
            IServiceConnectionTokenCache tokenCache,
            IConnectLogger logger)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            // Runs before the other null checks, so a missing Authority, ClientId or Scopes raises
            // ArgumentException even if tokenCache or httpClient is also null.
            ValidateOptions(options);
            _tokenCache = tokenCache ?? throw new ArgumentNullException(nameof(tokenCache));
            _oidcProtocolHandler = new OidcProtocolHandler(httpClient ?? throw new ArgumentNullException(nameof(httpClient)));
            _logger = logger;
        }

        public async Task<string> GetAccessTokenAsync()
        {
            return await GetAccessTokenAsync(null);
        }

        public async Task<string> GetAccessTokenAsync(string audienceId)
        {
            _logger.LogDebug("GetAccessTokenAsync for client " + _options.ClientId);
            // Fast path without the lock while the cached token is still within its validity
            // window.
            if (!_tokenCache.Valid(audienceId))
            {
                _logger.LogDebug("GetAccessTokenAsync access token cache not valid for " + _options.ClientId);
                await semaphoreSlim.WaitAsync();
                try
                {
                    // Checked again after taking the lock because another caller may have fetched
                    // the token while this one waited.
                    if (!_tokenCache.Valid(audienceId))
                    {
                        _logger.LogDebug("GetAccessTokenAsync inside Semaphore access token cache not valid for " + _options.ClientId);
                        var parameters = new Parameters();
                        // GetAudience throws InvalidAudienceException for an unknown id before any
                        // network call is made.
                        var audience = GetAudience(audienceId);
                        var scopes = GetScopes(audienceId);
                        // A blank audience, e.g. Audience set to an empty string, sends no
                        // audience parameter at all.
                        if (!string.IsNullOrWhiteSpace(audience))
                        {
                            parameters.Add("audience", audience);
                        }

                        _logger.LogDebug("GetAccessTokenAsync get disco from " + _options.Authority);
                        var disco = await _oidcProtocolHandler.GetDiscoveryDocumentAsync(_options.Authority, _options.ValidateEndpointsInDisoveryDocument);
                        using var request = new ClientCredentialsTokenRequest
                        {
                            Address = disco.TokenEndpoint,
                            ClientId = _options.ClientId,
                            ClientSecret = _options.ClientSecret,
                            ClientCredentialStyle = ClientCredentialStyle.PostBody,
                            Scope = string.Join(" ", scopes),
                            Parameters = parameters
                        };

                        _logger.LogDebug("GetAccessTokenAsync get access token using client credentials for " + _options.ClientId);
                        var response = await _oidcProtocolHandler.RequestClientCredentialsTokenAsync(request);
                        // There is no previous refresh token to carry over; ExpiresAt becomes now
                        // plus ExpiresIn, which DefaultConnectionTokenCache shortens by five
                        // minutes.
                        var newCurrentConnection = ConnectionTokenFactory.Create(response, null);
                        _tokenCache.Set(newCurrentConnection, audienceId);
                        _logger.LogInformation("GetAccessTokenAsync successfully got access token for client " + _options.ClientId);
                    }
                }
                finally
                {
                    // Released in finally so a failed discovery or token request does not leave
                    // the lock held for later callers.
                    semaphoreSlim.Release();
                }
            }
            // Read back from the cache rather than the response, so the fresh and cached paths
            // both return the token the same way.
            return _tokenCache.Get(audienceId).AccessToken;
        }

        public async Task<string> GetAuthorizationHeaderAsync()
        {
            return await GetAuthorizationHeaderAsync(null);
        }

        public async Task<string> GetAuthorizationHeaderAsync(string audienceId)
        {
            var accessToken = await GetAccessTokenAsync(audienceId);
            return $"Bearer {accessToken}";
        }

        private string GetAudience(string audienceId)
        {
            if (IsDefaultAudience(audienceId))
            {
                return _options.Audience;
            };

            if (_options.AdditionalAudiences?.ContainsKey(audienceId) == true)
            {
                return _options.AdditionalAudiences[audienceId];
            }

            throw new InvalidAudienceException($"{audienceId} not found");
        }

        private IEnumerable<string> GetScopes(string audienceId)
        {
            if (IsDefaultAudience(audienceId))
            {
                return _options.Scopes;
            };

            if (_options.AdditionalScopes?.ContainsKey(audienceId) == true)
            {
                return _options.AdditionalScopes[audienceId];
            }

            // Unlike audiences, an unknown id is not an error here: it gets an empty scope list,
            // so Scope is sent as an empty string.
            return new List<string>();
        }

        private static bool IsDefaultAudience(string audienceId)
        {
            // Null counts as default; otherwise the id must equal "Default" ignoring case, so
            // "default" also maps to Audience and Scopes.
            return audienceId?.Equals("Default", StringComparison.OrdinalIgnoreCase) ?? true;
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

            // Scopes must be non-null and non-empty here, while BaseUserConnection checks only
            // Authority and ClientId.
            if (options.Scopes == null || !options.Scopes.Any())
            {
                throw new ArgumentException(nameof(options.Scopes));
            }
        }
    }
}
