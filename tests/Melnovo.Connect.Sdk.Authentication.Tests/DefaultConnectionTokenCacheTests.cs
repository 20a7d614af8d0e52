/*
 * Job 11: the token cache, one token per audience, valid until five minutes before expiry.
 */
namespace Melnovo.Connect.Sdk.Authentication.Tests;

public class DefaultConnectionTokenCacheTests
{
    /// <summary>
    /// ExpiresAt is local time, minutesLeft minutes from now.
    /// </summary>
    private static ConnectionToken Token(string name, double minutesLeft) => new ConnectionToken
    {
        AccessToken = name + "-access",
        IdentityToken = name + "-identity",
        RefreshToken = name + "-refresh",
        ExpiresAt = DateTime.Now.AddMinutes(minutesLeft)
    };

    [Fact]
    public void Keeps_a_token_until_five_minutes_before_it_expires()
    {
        using var cache = new DefaultConnectionTokenCache();
        var token = Token("user", 6);
        cache.Set(token);

        Assert.True(cache.Valid());
        var cached = cache.Get();
        Assert.Equal((token.AccessToken, token.IdentityToken, token.RefreshToken, token.ExpiresAt),
            (cached.AccessToken, cached.IdentityToken, cached.RefreshToken, cached.ExpiresAt));

        // Four minutes left is inside the five-minute margin, so the replacing token still counts
        // as set but is not Valid; the first token, with six, was one minute clear of it.
        cache.Set(Token("user", 4));
        Assert.True(cache.Initialized());
        Assert.False(cache.Valid());
    }

    [Fact]
    public void Keeps_audiences_apart_with_null_as_the_default()
    {
        using var cache = new DefaultConnectionTokenCache();
        cache.Set(Token("default", 60));
        cache.Set(Token("reports", 60), "reports");

        // Set without an audience, Get with DefaultAudienceId and Get(null) all reach the same
        // entry.
        Assert.Equal("default-access", cache.Get(AuthenticationConstants.DefaultAudienceId).AccessToken);
        Assert.Equal("reports-access", cache.Get("reports").AccessToken);
        Assert.Equal("default-access", cache.Get(null).AccessToken);
        // An audience never set is neither initialized nor valid, and Get gives null for it rather
        // than throwing.
        Assert.False(cache.Initialized("other"));
        Assert.False(cache.Valid("other"));
        Assert.Null(cache.Get("other"));
    }

    [Fact]
    public void Set_null_clears_only_that_audience()
    {
        using var cache = new DefaultConnectionTokenCache();
        cache.Set(Token("default", 60));
        cache.Set(Token("reports", 60), "reports");

        // Null clears the default entry only, so reports stays valid.
        cache.Set(null);

        Assert.False(cache.Initialized());
        Assert.False(cache.Valid());
        Assert.Null(cache.Get());
        Assert.True(cache.Valid("reports"));
    }
}
