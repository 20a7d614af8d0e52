/*
 * Jobs 2 to 4: client-credentials tokens for the default audience, a configured extra audience and
 * an explicit one, from the stand-in authority.
 */
namespace Melnovo.Connect.Sdk.Authentication.Tests;

[Collection(AuthorityFixture.Name)]
public class ServiceToServiceConnectionTests(AuthorityFixture authority)
{
    private AuthenticationOptions Options(string secret = "service-secret") => new AuthenticationOptions
    {
        Authority = authority.Authority,
        ClientId = "service-client",
        ClientSecret = secret,
        AdditionalAudiences = new Dictionary<string, string> { ["reports"] = "https://reports.example" },
        AdditionalScopes = new Dictionary<string, IEnumerable<string>> { ["reports"] = ["reports.read", "reports.write"] }
    };

    /// <summary>
    /// Tests pass the cache in, so they can seed it and check what ends up cached.
    /// </summary>
    private static ServiceToServiceConnection Connect(AuthenticationOptions options, DefaultConnectionTokenCache cache, HttpMessageHandler handler = null) =>
        new ServiceToServiceConnection(options, new HttpClient(handler ?? new HttpClientHandler()), cache, new TestLogger());

    [Fact]
    public async Task Gets_a_token_for_the_default_audience_and_serves_it_from_the_cache()
    {
        var handler = new CountingHandler();
        var connection = Connect(Options(), new DefaultConnectionTokenCache(), handler);

        var token = await connection.GetAccessTokenAsync();
        // Options sets neither an audience nor Scopes, so the aud claim and the ac_am scope come
        // from defaults.
        Assert.Equal("https://api.connect.melnovo.com", AuthorityFixture.Claim(token, "aud"));
        Assert.Equal("ac_am", AuthorityFixture.Claim(token, "scope"));

        var requests = handler.Requests;
        Assert.Equal("Bearer " + token, await connection.GetAuthorizationHeaderAsync());
        // Building the header reuses the cached token, so the request count stays the same.
        Assert.Equal(requests, handler.Requests);
    }

    [Fact]
    public async Task Renews_a_token_within_five_minutes_of_expiry()
    {
        var cache = new DefaultConnectionTokenCache();
        // Four minutes left is inside the renewal margin, so the call below must fetch a new token
        // and overwrite this one.
        cache.Set(new ConnectionToken { AccessToken = "old", ExpiresAt = DateTime.Now.AddMinutes(4) });

        var token = await Connect(Options(), cache).GetAccessTokenAsync(AuthenticationConstants.DefaultAudienceId);

        Assert.NotEqual("old", token);
        Assert.Equal(token, cache.Get().AccessToken);
    }

    [Fact]
    public async Task Gets_a_token_for_a_configured_audience_cached_under_its_id()
    {
        var cache = new DefaultConnectionTokenCache();
        var connection = Connect(Options(), cache);

        // reports is an id from AdditionalAudiences. The request uses the mapped audience and the
        // scopes joined with a space, and the token is cached under reports, leaving the default
        // entry unset.
        var header = await connection.GetAuthorizationHeaderAsync("reports");

        var token = cache.Get("reports").AccessToken;
        Assert.Equal("Bearer " + token, header);
        Assert.Equal("https://reports.example", AuthorityFixture.Claim(token, "aud"));
        Assert.Equal("reports.read reports.write", AuthorityFixture.Claim(token, "scope"));
        Assert.False(cache.Initialized(null));
        Assert.Equal(token, await connection.GetAccessTokenAsync("reports"));
        // An id that is not in AdditionalAudiences throws InvalidAudienceException.
        await Assert.ThrowsAsync<InvalidAudienceException>(() => connection.GetAccessTokenAsync("unknown"));
    }

    [Fact]
    public async Task Gets_a_token_for_an_explicit_audience_cached_under_it_and_its_scopes()
    {
        var connection = Connect(Options(), new DefaultConnectionTokenCache());

        // With an explicit audience and scopes, the audience goes into aud exactly as given.
        var token = await connection.GetAccessTokenAsync("https://files.example", "files.read files.write");

        Assert.Equal("https://files.example", AuthorityFixture.Claim(token, "aud"));
        Assert.Equal("files.read files.write", AuthorityFixture.Claim(token, "scope"));
        // The same audience and scopes are expected to return the first token. A different scope
        // string with the same audience gives a token scoped to files.read alone.
        Assert.Equal(token, await connection.GetAccessTokenAsync("https://files.example", "files.read files.write"));
        Assert.Equal("files.read", AuthorityFixture.Claim(await connection.GetAccessTokenAsync("https://files.example", "files.read"), "scope"));
        await connection.GetAccessTokenAsync("reports");
        // With two arguments, reports is taken as a literal audience, not looked up as an id, so
        // aud is reports itself.
        Assert.Equal("reports", AuthorityFixture.Claim(await connection.GetAccessTokenAsync("reports", "files.read"), "aud"));
        // A blank audience or empty scopes throw ArgumentNullException, the exact type
        // Assert.ThrowsAsync requires.
        await Assert.ThrowsAsync<ArgumentNullException>(() => connection.GetAccessTokenAsync(" ", "files.read"));
        await Assert.ThrowsAsync<ArgumentNullException>(() => connection.GetAccessTokenAsync("https://files.example", ""));
    }

    [Fact]
    public void Rejects_options_without_authority_client_or_scopes()
    {
        var cache = new DefaultConnectionTokenCache();
        var noAuthority = Options();
        noAuthority.Authority = " ";
        var noClient = Options();
        noClient.ClientId = null;
        var noScopes = Options();
        // An empty Scopes list is rejected at construction, like a blank authority or a null
        // client id.
        noScopes.Scopes = [];

        // Assert.Throws needs ArgumentException exactly, so even the null client id must not throw
        // ArgumentNullException.
        Assert.Throws<ArgumentException>(() => Connect(noAuthority, cache));
        Assert.Throws<ArgumentException>(() => Connect(noClient, cache));
        Assert.Throws<ArgumentException>(() => Connect(noScopes, cache));
    }

    [Fact]
    public async Task A_rejected_client_throws_OidcProtocolException_with_the_error_body()
    {
        var connection = Connect(Options("wrong-secret"), new DefaultConnectionTokenCache());

        var exception = await Assert.ThrowsAsync<OidcProtocolException>(() => connection.GetAccessTokenAsync());

        Assert.Contains("invalid_client", exception.InnerException.Message);
    }
}
