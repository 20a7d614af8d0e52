/*
 * Job 1: connections that hand back a fixed token, and the account token's argument checks.
 */
namespace Melnovo.Connect.Sdk.Authentication.Tests;

public class FixedTokenConnectionTests
{
    [Fact]
    public async Task Hands_back_the_fixed_token_and_its_bearer_header()
    {
        // The token is returned as given, and the header is Bearer, one space and that token.
        IConnection connection = new AccessTokenConnection("plain-token");
        Assert.Equal("plain-token", await connection.GetAccessTokenAsync());
        Assert.Equal("Bearer plain-token", await connection.GetAuthorizationHeaderAsync());

        connection = new AccountAccessTokenConnection(new AuthenticationOptions { AccountAccessToken = "account-token" });
        Assert.Equal("account-token", await connection.GetAccessTokenAsync());
        Assert.Equal("Bearer account-token", await connection.GetAuthorizationHeaderAsync());
    }

    [Fact]
    public void Account_token_needs_options_and_a_token()
    {
        // Assert.Throws matches the exact type: null options throw ArgumentNullException, while a
        // missing or whitespace-only token must throw ArgumentException itself, not a subclass.
        Assert.Throws<ArgumentNullException>(() => new AccountAccessTokenConnection(null));
        Assert.Throws<ArgumentException>(() => new AccountAccessTokenConnection(new AuthenticationOptions()));
        Assert.Throws<ArgumentException>(() => new AccountAccessTokenConnection(new AuthenticationOptions { AccountAccessToken = "  " }));
    }
}
