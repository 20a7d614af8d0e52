/*
 * Gets a user's access token by falling back through several sources in order. The order is
 * refresh-token storage (read once per instance), the cache, a refresh-token request to the
 * discovery document's token endpoint, and finally the login dialog. A static semaphore serializes
 * this across all instances, and the cache is rechecked inside it. The switch methods skip the
 * cache and always open the dialog with options that ask for a new context, user, account or
 * solution, then store the token it returns.
 */
namespace Melnovo.Connect.Sdk.Authentication;

using IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

public class UserConnection : BaseUserConnection, ISwitchUserConnection
{
    private readonly ILoginDialog _loginDialog;
    private readonly IRefreshTokenStorage _refreshTokenStorage;
    /// <summary>
    /// Set as soon as storage is read, even when nothing was stored, so storage is queried at most
    /// once per instance.
    /// </summary>
    private bool _loadedFromStorage = false;
    /// <summary>
    /// Static, so all user connections share one lock, separate from the one in
    /// ServiceToServiceConnection.
    /// </summary>
    static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

    public UserConnection(AuthenticationOptions options, HttpClient httpClient, ILoginDialog loginDialog, IRefreshTokenStorage refreshTokenStorage, IConnectionTokenCache tokenCache)
        : base(options, httpClient, tokenCache, refreshTokenStorage)
    {
        this._loginDialog = loginDialog;
        this._refreshTokenStorage = refreshTokenStorage;
    }

    public override async Task<string> GetAccessTokenAsync()
    {
        if (!TokenCache.Valid())
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                if (!_loadedFromStorage)
                {
                    var storageValue = await this._refreshTokenStorage.LoadAsync();
                    this._loadedFromStorage = true;
                    // A stored value seeds the cache, so the refresh step below can use its
                    // refresh token without a dialog.
                    if (storageValue != null)
                    {
                        var connectionToken = new ConnectionToken
                        {
                            RefreshToken = storageValue.RefreshToken,
                            AccessToken = storageValue.AccessToken
                        };
                        TokenCache.Set(connectionToken);
                    }
                }

                // With nothing cached, the dialog opens without a discovery document because none
                // has been fetched yet; returning inside try still releases the semaphore.
                if (!TokenCache.Initialized())
                {
                    return await InitializeTokenCacheFromLoginAsync(null);
                }

                // Also serves as the recheck for callers that waited: if the token loaded or
                // refreshed by an earlier caller is valid, no request is made.
                if (!TokenCache.Valid())
                {
                    var disco = await this.OidcProtocolHandler.GetDiscoveryDocumentAsync(this.Options.Authority, this.Options.ValidateEndpointsInDisoveryDocument);

                    var cachedToken = TokenCache.Get();
                    // Without a refresh token the only way forward is the login dialog, which gets
                    // the discovery document already fetched.
                    if (string.IsNullOrWhiteSpace(cachedToken.RefreshToken))
                    {
                        return await InitializeTokenCacheFromLoginAsync(disco);
                    }

                    // The cached access token is sent as previous_token only when one exists;
                    // otherwise Parameters is null.
                    using (var request = new RefreshTokenRequest
                    {
                        Address = disco.TokenEndpoint,
                        ClientId = this.Options.ClientId,
                        ClientSecret = this.Options.ClientSecret,
                        ClientCredentialStyle = ClientCredentialStyle.PostBody,
                        Scope = string.Join(" ", Options.Scopes),
                        RefreshToken = cachedToken.RefreshToken,
                        Parameters = !string.IsNullOrWhiteSpace(cachedToken.AccessToken) ? new Parameters
                        {
                            { "previous_token", cachedToken.AccessToken }
                        } : null
                    })
                    {
                        var response = await HttpClient.RequestRefreshTokenAsync(request);
                        if (response.IsError)
                        {
                            // The InvalidGrantError and UnauthorizedError cases lead to a new
                            // sign-in. Any other error throws OidcProtocolException carrying the
                            // response body, or a fixed note when there is no body.
                            if (IsErrorResponse(response, InvalidGrantError) || IsErrorResponse(response, UnauthorizedError))
                            {
                                return await InitializeTokenCacheFromLoginAsync(disco);
                            }

                            var message = response.HttpResponse?.Content != null
                                ? await response.HttpResponse.Content.ReadAsStringAsync()
                                : "No error details available (HTTP response content is null)";

                            throw new OidcProtocolException(response.HttpErrorReason, new Exception(message), response.HttpStatusCode);
                        }

                        // When the option is on, a JWT without the connect context claims is
                        // dropped and the user signs in again; a token that is not a JWT skips
                        // this check.
                        if (this.Options.ValidateMissingContextClaims && response.AccessToken.IsJwt(out JwtSecurityToken token) && !IncludesConnectContextClaims(token))
                        {
                            return await InitializeTokenCacheFromLoginAsync(disco);
                        }

                        // The old refresh token is passed to the factory along with the response.
                        TokenCache.Set(ConnectionTokenFactory.Create(response, cachedToken.RefreshToken));
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        return TokenCache.Get().AccessToken;
    }

    /// <summary>
    /// Clears the base connection state first, then asks the dialog to end the session for this
    /// connection.
    /// </summary>
    public override async Task LogoutAsync()
    {
        await base.LogoutAsync();
        await this._loginDialog.LogoutAsync(this);
    }

    /// <summary>
    /// A null token from the dialog means sign-in did not complete and throws LoginException;
    /// nothing is cached in that case.
    /// </summary>
    private async Task<string> InitializeTokenCacheFromLoginAsync(DiscoveryDocumentResponse? disco)
    {
        var connectionToken = await _loginDialog.OpenAsync(false, disco);
        if (connectionToken == null)
        {
            throw new LoginException();
        }

        TokenCache.Set(connectionToken);
        return TokenCache.Get().AccessToken;
    }

    public async Task<string> SwitchUserContextAsync()
    {
        return await LoginAsync(new LoginDialogOpenOptions
        {
            PromptContext = true
        });
    }

    public async Task<string> SwitchUserAsync()
    {
        return await LoginAsync(new LoginDialogOpenOptions
        {
            Prompt = true
        });
    }

    public async Task<string> SwitchToAccountAsync(string hint, bool force = false)
    {
        return await LoginAsync(new LoginDialogOpenOptions
        {
            AccountHint = hint,
            ForceHints = force
        });
    }

    public async Task<string> SwitchToSolutionAsync(string hint, bool force = false)
    {
        return await LoginAsync(new LoginDialogOpenOptions
        {
            SolutionHint = hint,
            ForceHints = force
        });
    }

    /// <summary>
    /// Shared by the switch methods; the new token replaces the cached one whatever state that one
    /// was in.
    /// </summary>
    private async Task<string> LoginAsync(LoginDialogOpenOptions options)
    {
        var connectionToken = await _loginDialog.OpenAsync(options);
        if (connectionToken == null)
        {
            throw new LoginException();
        }

        TokenCache.Set(connectionToken);
        return TokenCache.Get().AccessToken;
    }
}
