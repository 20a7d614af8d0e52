/*
 * Jobs 6 to 10: a user signed in through the caller's login dialog at the stand-in authority;
 * switching, the user's claims, sign-out links and the session's storage.
 */
using System.Net;

namespace Melnovo.Connect.Sdk.Authentication.Tests;

/// <summary>
/// Every test here shares one AuthorityFixture through this xUnit collection, so all of them use
/// the same authority endpoints; each test still builds its own connection through Connect.
/// </summary>
[Collection(AuthorityFixture.Name)]
public class UserConnectionTests(AuthorityFixture authority)
{
    /// <summary>
    /// Connect builds a fresh UserConnection from a new TestLoginDialog, the given or a new
    /// TestStorage and a new DefaultConnectionTokenCache. Options default to the fixture's
    /// UserOptions and the handler to a plain HttpClientHandler. The dialog and storage are
    /// returned so tests can inspect what the connection did with them.
    /// </summary>
    private (UserConnection Connection, TestLoginDialog Dialog, TestStorage Storage) Connect(
        TestStorage storage = null, AuthenticationOptions options = null, HttpMessageHandler handler = null)
    {
        var dialog = new TestLoginDialog(authority);
        storage ??= new TestStorage();
        var connection = new UserConnection(options ?? authority.UserOptions(), new HttpClient(handler ?? new HttpClientHandler()), dialog, storage, new DefaultConnectionTokenCache());
        return (connection, dialog, storage);
    }

    [Fact]
    public async Task Signs_in_through_the_dialog_once_then_serves_the_cache()
    {
        var (connection, dialog, storage) = Connect();

        var token = await connection.GetAccessTokenAsync();

        Assert.Equal(dialog.LastToken.AccessToken, token);
        // The dialog opened exactly once, and the value it recorded is null here, while the
        // refused-refresh case below expects a non-null one.
        Assert.Null(Assert.Single(dialog.OpenedWithDisco));
        // The second call returns the same token without reopening the dialog, and storage was
        // loaded only once across both calls.
        Assert.Equal(token, await connection.GetAccessTokenAsync());
        Assert.Single(dialog.OpenedWithDisco);
        Assert.Equal(1, storage.Loads);
    }

    [Fact]
    public async Task Renews_a_stored_pair_without_the_dialog()
    {
        var storage = await authority.StoredAsync("alice");
        var stored = storage.Value.RefreshToken;
        var (connection, dialog, _) = Connect(storage);

        var token = await connection.GetAccessTokenAsync();

        Assert.Equal("alice", AuthorityFixture.Claim(token, "sub"));
        // Renewing from the stored refresh token leaves the connection holding a different refresh
        // token from the stored one.
        Assert.NotEqual(stored, connection.GetCurrentConnectionDetails().RefreshToken);
        Assert.Empty(dialog.OpenedWithDisco);
    }

    [Fact]
    public async Task Reopens_the_dialog_when_the_refresh_token_is_refused_or_the_claims_are_missing()
    {
        // The authority refuses the refresh token "unknown", so this connection can only get a
        // token by opening the dialog.
        var (refused, refusedDialog, _) = Connect(new TestStorage { Value = new RefreshTokenStorageValue { RefreshToken = "unknown" } });
        // Bob's stored pair can be renewed, but with validateMissingContextClaims set, the
        // connection still opens the dialog (see the assertions below).
        var (noClaims, noClaimsDialog, _) = Connect(await authority.StoredAsync("bob"), authority.UserOptions(validateMissingContextClaims: true));

        // The dialog signs in as alice, so a sub of alice shows the token came from the dialog and
        // not from the refused refresh token.
        Assert.Equal("alice", AuthorityFixture.Claim(await refused.GetAccessTokenAsync(), "sub"));
        Assert.NotNull(Assert.Single(refusedDialog.OpenedWithDisco));
        var token = await noClaims.GetAccessTokenAsync();
        Assert.Equal(noClaimsDialog.LastToken.AccessToken, token);
        Assert.NotNull(Assert.Single(noClaimsDialog.OpenedWithDisco));
    }

    [Fact]
    public async Task A_dialog_that_gives_no_token_throws_LoginException()
    {
        var (connection, dialog, _) = Connect();
        // With no user set, the dialog yields no token. Both a plain token request and a switch
        // must throw, and no connection details may be left behind.
        dialog.User = null;

        await Assert.ThrowsAsync<LoginException>(() => connection.GetAccessTokenAsync());
        await Assert.ThrowsAsync<LoginException>(() => connection.SwitchUserAsync());
        Assert.Null(connection.GetCurrentConnectionDetails());
    }

    [Fact]
    public async Task Switching_opens_the_dialog_with_matching_options_and_caches_its_token()
    {
        var (connection, dialog, _) = Connect();
        // The four switch calls run in this order, and each one's returned token must become the
        // current access token.
        var switches = new Func<Task<string>>[]
        {
            connection.SwitchUserContextAsync,
            connection.SwitchUserAsync,
            () => connection.SwitchToAccountAsync("account-1", true),
            () => connection.SwitchToSolutionAsync("solution-1")
        };

        foreach (var switchAsync in switches)
        {
            var token = await switchAsync();
            Assert.Equal(dialog.LastToken.AccessToken, token);
            Assert.Equal(token, connection.GetCurrentConnectionDetails().AccessToken);
        }

        // There is one tuple per dialog opening, in call order. The context switch sets
        // PromptContext, the user switch sets Prompt, the account switch passes its hint and sets
        // ForceHints from its true argument, and the solution switch passes a hint without forcing
        // it.
        Assert.Equal(
            [(true, false, null, null, false), (false, true, null, null, false), (false, false, "account-1", null, true), (false, false, null, "solution-1", false)],
            dialog.OpenedWithOptions.Select(o => (o.PromptContext, o.Prompt, o.AccountHint, o.SolutionHint, o.ForceHints)));
    }

    [Fact]
    public async Task Gives_the_signed_in_users_claims()
    {
        var (connection, _, _) = Connect();

        var user = await connection.GetUserAsync();

        Assert.Equal("alice@example.com", user.Identity.Name);
        Assert.Equal("OIDC", user.Identity.AuthenticationType);
        Assert.True(user.IsInRole("admin") && user.IsInRole("user"));
        Assert.False(user.IsInRole("owner"));
    }

    [Fact]
    public async Task Sign_out_link_carries_the_identity_token_only_without_confirmation()
    {
        var (connection, dialog, _) = Connect();
        var endpoint = authority.Authority + "/connect/endsession";

        // Before sign-in there is no identity token, so the link is just the endpoint. After
        // sign-in, the identity token is appended as id_token_hint. Passing true drops the hint
        // again.
        Assert.Equal(endpoint, (await connection.GetEndSessionUrlAsync()).ToString());
        await connection.GetAccessTokenAsync();

        Assert.Equal(endpoint + "?id_token_hint=" + dialog.LastToken.IdentityToken, (await connection.GetEndSessionUrlAsync()).ToString());
        Assert.Equal(endpoint, (await connection.GetEndSessionUrlAsync(true)).ToString());
    }

    [Fact]
    public async Task Sign_out_link_falls_back_to_the_authority_and_EndSessionPath()
    {
        // A discovery document without end_session_endpoint.
        var handler = new CountingHandler
        {
            Reply = request => request.RequestUri.AbsolutePath != "/.well-known/openid-configuration" ? null : new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent($$"""{"issuer":"{{authority.Authority}}","jwks_uri":"{{authority.Authority}}/jwks"}""")
            }
        };
        // The handler answers only the discovery request, and its document has no
        // end_session_endpoint.
        var (connection, _, _) = Connect(handler: handler);

        // The expected link is the authority followed by /v2/logout.
        Assert.Equal(authority.Authority + "/v2/logout", (await connection.GetEndSessionUrlAsync(true)).ToString());
    }

    [Fact]
    public async Task Stores_reads_and_ends_the_session()
    {
        var (connection, dialog, storage) = Connect();
        // StoreAsync before any sign-in writes nothing, so storage stays null.
        await connection.StoreAsync();
        Assert.Null(storage.Value);

        await connection.GetAccessTokenAsync();
        await connection.StoreAsync();
        var current = connection.GetCurrentConnectionDetails();
        Assert.Equal((dialog.LastToken.AccessToken, dialog.LastToken.IdentityToken, dialog.LastToken.RefreshToken), (current.AccessToken, current.IdentityToken, current.RefreshToken));
        // The stored value holds the current refresh and access tokens.
        Assert.Equal((current.RefreshToken, current.AccessToken), (storage.Value.RefreshToken, storage.Value.AccessToken));

        // LogoutAsync must clear storage, drop the current details and call the dialog's logout
        // exactly once.
        await connection.LogoutAsync();

        Assert.Null(storage.Value);
        Assert.Null(connection.GetCurrentConnectionDetails());
        Assert.Equal(1, dialog.Logouts);
    }
}
