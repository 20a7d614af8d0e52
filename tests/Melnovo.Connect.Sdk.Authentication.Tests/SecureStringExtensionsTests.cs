/*
 * Job 13: strings and tokens to secure strings and back.
 */
using System.Security;

namespace Melnovo.Connect.Sdk.Authentication.Tests;

public class SecureStringExtensionsTests
{
    [Fact]
    public void Maps_strings_and_tokens_both_ways()
    {
        // The round trip gives back the same text.
        Assert.Equal("secret", "secret".ToSecureString().ToInsecureString());

        var token = new ConnectionToken { AccessToken = "access", IdentityToken = "identity", RefreshToken = "refresh", ExpiresAt = DateTime.Now.AddHours(1) };
        // ConnectionTokenSecure is disposable, so it is disposed when the test ends.
        using var secure = token.ToConnectionTokenSecure();
        Assert.Equal(token.ExpiresAt, secure.ExpiresAt);
        var back = secure.ToConnectionToken();
        Assert.Equal((token.AccessToken, token.IdentityToken, token.RefreshToken, token.ExpiresAt),
            (back.AccessToken, back.IdentityToken, back.RefreshToken, back.ExpiresAt));
    }

    [Fact]
    public void Null_stays_null()
    {
        // Converting a null in either direction gives null instead of throwing.
        Assert.Null(((string)null).ToSecureString());
        Assert.Null(((SecureString)null).ToInsecureString());
        Assert.Null(((ConnectionToken)null).ToConnectionTokenSecure());
        Assert.Null(((ConnectionTokenSecure)null).ToConnectionToken());

        using var secure = new ConnectionToken { AccessToken = "access" }.ToConnectionTokenSecure();
        // Fields left null in the token stay null in both directions; only the access token is set
        // here.
        Assert.Null(secure.RefreshToken);
        var back = secure.ToConnectionToken();
        Assert.Equal(("access", null, null), (back.AccessToken, back.IdentityToken, back.RefreshToken));
    }
}
