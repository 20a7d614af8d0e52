/*
 * Obtains client-credentials access tokens for a service, one per audience, and caches them
 * through the injected token cache. Each request first checks the cache. On a miss it takes a
 * semaphore shared by every instance and rechecks. It then reads the discovery document to find
 * the token endpoint, posts the client id and secret in the body with the audience and scopes, and
 * stores the result under the same key. The key is either an audience id resolved through the
 * options, with null or the default id meaning the main audience, or, in the two-argument
 * overload, the audience string and the scopes together. The header methods wrap the token as a
 * bearer value.
 */
namespace Melnovo.Connect.Sdk.Authentication;

using Melnovo.Connect.Sdk.Core;
using System.Collections.Generic;
using System.Net.Http.Headers;

public class ServiceToServiceConnection : IConnection, IServiceToServiceConnection
{
    private readonly IServiceConnectionTokenCache _tokenCache;
    private readonly OidcProtocolHandler _oidcProtocolHandler;
    private readonly IConnectLogger _logger;
    private readonly AuthenticationOptions _options;

    /// <summary>
    /// Options are checked before anything else, so a missing authority, client id or scope list
    /// fails construction with an ArgumentException rather than on the first token request.
    /// </summary>
    public ServiceToServiceConnection(AuthenticationOptions options, HttpClient httpClient, IServiceConnectionTokenCache tokenCache, IConnectLogger logger)
    {
        this._options = options ?? throw new ArgumentNullException(nameof(options));
        ValidateOptions(options);

        this._tokenCache = tokenCache ?? throw new ArgumentNullException(nameof(tokenCache));
        this._oidcProtocolHandler = new OidcProtocolHandler(httpClient ?? throw new ArgumentNullException(nameof(httpClient)));
        this._logger = logger;
    }

    /// <summary>
    /// Static, so at most one token request runs at a time across all instances of this class,
    /// whatever the audience; a count of one makes it a mutual-exclusion lock.
    /// </summary>
    static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Null selects the default audience and its scopes; see IsDefaultAudience.
    /// </summary>
    public async Task<string> GetAccessTokenAsync()
    {
        return await GetAccessTokenAsync(null);
    }

    public async Task<string> GetAccessTokenAsync(string audienceId)
    {
        _logger.LogDebug("GetAccessTokenAsync for client " + this._options.ClientId);
        // Checked without the lock so that a valid cached token is returned without waiting.
        if (!_tokenCache.Valid(audienceId))
        {
            _logger.LogDebug("GetAccessTokenAsync access token cache not valid for " + this._options.ClientId);
            await semaphoreSlim.WaitAsync();
            try
            {
                // Rechecked after the wait, so a caller that queued behind another one finds the
                // token that caller stored and skips the network request.
                if (!_tokenCache.Valid(audienceId))
                {
                    _logger.LogDebug("GetAccessTokenAsync inside Semaphore access token cache not valid for " + this._options.ClientId);
                    IdentityModel.Client.Parameters parameters = new IdentityModel.Client.Parameters();
                    // Both lookups run before any network call, so an unknown audience id throws
                    // InvalidAudienceException here, and the finally block still releases the
                    // semaphore.
                    string audience = GetAudience(audienceId);
                    IEnumerable<string> scopes = GetScopes(audienceId);
                    // The audience parameter is sent only when the resolved value has text, so a
                    // blank default audience leaves the request without one.
                    if (!string.IsNullOrWhiteSpace(audience))
                    {
                        parameters.Add("audience", audience);
                    }

                    _logger.LogDebug("GetAccessTokenAsync get disco from " + this._options.Authority);
                    var disco = await _oidcProtocolHandler.GetDiscoveryDocumentAsync(this._options.Authority, this._options.ValidateEndpointsInDisoveryDocument);
                    // Scopes are joined with single spaces, e.g. ["api.read", "api.write"] becomes
                    // "api.read api.write"; an empty list gives an empty scope string.
                    using (var request = new IdentityModel.Client.ClientCredentialsTokenRequest
                    {
                        Address = disco.TokenEndpoint,
                        ClientId = this._options.ClientId,
                        ClientSecret = this._options.ClientSecret,
                        ClientCredentialStyle = IdentityModel.Client.ClientCredentialStyle.PostBody,
                        Scope = string.Join(" ", scopes),
                        Parameters = parameters
                    })
                    {
                        _logger.LogDebug("GetAccessTokenAsync get access token using client credentials for " + this._options.ClientId);
                        var response = await _oidcProtocolHandler.RequestClientCredentialsTokenAsync(request);
                        var connectionToken = ConnectionTokenFactory.Create(response, null);
                        // Stored under the caller's audience id, not the resolved audience, so
                        // later calls with the same id hit this entry.
                        _tokenCache.Set(connectionToken, audienceId);
                        _logger.LogInformation("GetAccessTokenAsync successfully got access token for client " + this._options.ClientId);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        // Reads back the entry stored above, or the one stored by a caller that held the lock
        // earlier.
        return _tokenCache.Get(audienceId).AccessToken;
    }

    /// <summary>
    /// Unlike the overload above, the audience and scopes come straight from the caller and are not
    /// looked up in the options; blank values throw ArgumentNullException before the cache is
    /// touched.
    /// </summary>
    public async Task<string> GetAccessTokenAsync(string audience, string scopes)
    {
        if (string.IsNullOrWhiteSpace(audience))
        {
            throw new ArgumentNullException(nameof(audience));
        }

        if (string.IsNullOrWhiteSpace(scopes))
        {
            throw new ArgumentNullException(nameof(scopes));
        }

        _logger.LogDebug($"GetAccessTokenAsync for client {this._options.ClientId}, audience - {audience}, scopes - {scopes}");
        // Here the audience string and the scopes together are the cache key, so other scopes, or
        // an audience that equals a configured audience id, never get another request's token.
        var cacheKey = audience + " " + scopes;
        if (!_tokenCache.Valid(cacheKey))
        {
            _logger.LogDebug("GetAccessTokenAsync access token cache not valid for " + this._options.ClientId);
            await semaphoreSlim.WaitAsync();
            try
            {
                if (!_tokenCache.Valid(cacheKey))
                {
                    _logger.LogDebug("GetAccessTokenAsync inside Semaphore access token cache not valid for " + this._options.ClientId);
                    var parameters = new IdentityModel.Client.Parameters
                    {
                        { "audience", audience }
                    };

                    _logger.LogDebug("GetAccessTokenAsync get disco from " + this._options.Authority);
                    var disco = await _oidcProtocolHandler.GetDiscoveryDocumentAsync(this._options.Authority, this._options.ValidateEndpointsInDisoveryDocument);
                    using (var request = new IdentityModel.Client.ClientCredentialsTokenRequest
                    {
                        Address = disco.TokenEndpoint,
                        ClientId = this._options.ClientId,
                        ClientSecret = this._options.ClientSecret,
                        ClientCredentialStyle = IdentityModel.Client.ClientCredentialStyle.PostBody,
                        Scope = scopes,
                        Parameters = parameters
                    })
                    {
                         _logger.LogDebug("GetAccessTokenAsync get access token using client credentials for " + this._options.ClientId);
                        var response = await _oidcProtocolHandler.RequestClientCredentialsTokenAsync(request);
                        var connectionToken = ConnectionTokenFactory.Create(response, null);
                        _tokenCache.Set(connectionToken, cacheKey);
                        _logger.LogInformation("GetAccessTokenAsync successfully got access token for client " + this._options.ClientId);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        return _tokenCache.Get(cacheKey).AccessToken;
    }

    public async Task<string> GetAuthorizationHeaderAsync()
    {
        return await GetAuthorizationHeaderAsync(null);
    }

    /// <summary>
    /// Produces the scheme, a space and the token, e.g. "Bearer abc" for the token "abc".
    /// </summary>
    public async Task<string> GetAuthorizationHeaderAsync(string audienceId)
    {
        var token = await GetAccessTokenAsync(audienceId);
        return AuthenticationConstants.Bearer + " " + token;
    }

    /// <summary>
    /// Null or the default id maps to Options.Audience. Any other id must be a key of
    /// AdditionalAudiences; otherwise InvalidAudienceException is thrown, also when
    /// AdditionalAudiences is null.
    /// </summary>
    private string GetAudience(string audienceId)
    {
        if (IsDefaultAudience(audienceId))
        {
            return this._options.Audience;
        }

        if (this._options.AdditionalAudiences?.ContainsKey(audienceId) == true)
        {
            return this._options.AdditionalAudiences[audienceId];
        }

        throw new InvalidAudienceException($"{audienceId} not found");
    }

    /// <summary>
    /// Resolves like GetAudience, except that an id missing from AdditionalScopes yields an empty
    /// list instead of throwing. Because GetAudience runs first, this only happens for ids that are
    /// in AdditionalAudiences but not in AdditionalScopes.
    /// </summary>
    private IEnumerable<string> GetScopes(string audienceId)
    {
        if (IsDefaultAudience(audienceId))
        {
            return this._options.Scopes;
        }

        if (this._options.AdditionalScopes?.ContainsKey(audienceId) == true)
        {
            return this._options.AdditionalScopes[audienceId];
        }

        return new List<string>();
    }

    private static bool IsDefaultAudience(string audienceId)
    {
        // The comparison ignores case, so "default" and "DEFAULT" both count, and null counts too.
        return audienceId?.Equals(AuthenticationConstants.DefaultAudienceId, StringComparison.OrdinalIgnoreCase) == true || audienceId == null;
    }

    /// <summary>
    /// Audience is not required here, so the default audience may be blank; each exception message
    /// is just the property name.
    /// </summary>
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

        if (options.Scopes == null || !options.Scopes.Any())
        {
            throw new ArgumentException(nameof(options.Scopes));
        }
    }
}
