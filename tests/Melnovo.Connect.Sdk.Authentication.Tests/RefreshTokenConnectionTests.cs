/*
 * Job 5: renewing a stored refresh token at the stand-in authority, and the ways it fails.
 */
using System.Net;

namespace Melnovo.Connect.Sdk.Authentication.Tests;

[Collection(AuthorityFixture.Name)]
public class RefreshTokenConnectionTests(AuthorityFixture authority)
{
    /// <summary>
    /// Options default to the desktop client's. Each connection gets its own HttpClient and a fresh
    /// cache, so only the authority is shared.
    /// </summary>
    private RefreshTokenConnection Connect(TestStorage storage, AuthenticationOptions options = null, HttpMessageHandler handler = null) =>
        new RefreshTokenConnection(options ?? authority.UserOptions(), new HttpClient(handler ?? new HttpClientHandler()), storage, new DefaultConnectionTokenCache());

    [Fact]
    public async Task Loads_the_stored_pair_once_renews_it_and_caches_the_new_tokens()
    {
        var storage = await authority.StoredAsync("alice");
        var stored = storage.Value;
        var handler = new CountingHandler();
        var connection = Connect(storage, handler: handler);

        var token = await connection.GetAccessTokenAsync();

        var cached = connection.GetCurrentConnectionDetails();
        Assert.Equal(token, cached.AccessToken);
        Assert.Equal("alice", AuthorityFixture.Claim(token, "sub"));
        Assert.NotEqual(stored.RefreshToken, cached.RefreshToken);
        var requests = handler.Requests;
        Assert.Equal(token, await connection.GetAccessTokenAsync());
        // The second call is served from the cache: storage was loaded once and no HTTP request
        // was added.
        Assert.Equal((1, requests), (storage.Loads, handler.Requests));
    }

    [Fact]
    public async Task Throws_RefreshTokenException_when_it_cannot_renew()
    {
        var nothingStored = Connect(new TestStorage());
        var noRefreshToken = Connect(new TestStorage { Value = new RefreshTokenStorageValue { AccessToken = "access" } });
        var spent = await authority.StoredAsync("alice");
        await Connect(new TestStorage { Value = spent.Value }).GetAccessTokenAsync();
        var wrongClient = authority.UserOptions();
        wrongClient.ClientSecret = "wrong-secret";

        // Both a missing stored value and a stored value without a refresh token throw
        // RefreshTokenException.
        await Assert.ThrowsAsync<RefreshTokenException>(() => nothingStored.GetAccessTokenAsync());
        await Assert.ThrowsAsync<RefreshTokenException>(() => noRefreshToken.GetAccessTokenAsync());
        // invalid_grant, then a 401 Unauthorized
        await Assert.ThrowsAsync<RefreshTokenException>(() => Connect(spent).GetAccessTokenAsync());
        await Assert.ThrowsAsync<RefreshTokenException>(async () => await Connect(await authority.StoredAsync("alice"), wrongClient).GetAccessTokenAsync());
    }

    [Fact]
    public async Task Refuses_a_renewed_token_without_connect_claims_when_asked()
    {
        var options = authority.UserOptions(validateMissingContextClaims: true);

        await Assert.ThrowsAsync<MissingConnectClaimsException>(async () => await Connect(await authority.StoredAsync("bob"), options).GetAccessTokenAsync());
        Assert.NotNull(await Connect(await authority.StoredAsync("alice"), options).GetAccessTokenAsync());
        Assert.NotNull(await Connect(await authority.StoredAsync("bob")).GetAccessTokenAsync());
    }

    [Fact]
    public async Task Other_errors_throw_OidcProtocolException_with_status_and_body()
    {
        // Only the token endpoint is faked with a 503. For other requests Reply gives null, so
        // discovery still goes to the real authority.
        var handler = new CountingHandler
        {
            Reply = request => request.RequestUri.AbsolutePath == "/connect/token"
                ? new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) { Content = new StringContent("authority down for maintenance") }
                : null
        };

        var exception = await Assert.ThrowsAsync<OidcProtocolException>(async () => await Connect(await authority.StoredAsync("alice"), handler: handler).GetAccessTokenAsync());

        // The 503 is carried in StatusCode, and the body is the inner exception's message.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, exception.StatusCode);
        Assert.Equal("authority down for maintenance", exception.InnerException.Message);
    }
}
