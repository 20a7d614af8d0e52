/*
 * Job 14: discovery, client-credentials and userinfo calls, and a failed call's error body.
 */
using System.Net;
using IdentityModel.Client;

namespace Melnovo.Connect.Sdk.Authentication.Tests;

[Collection(AuthorityFixture.Name)]
public class OidcProtocolHandlerTests(AuthorityFixture authority)
{
    [Fact]
    public async Task Returns_discovery_token_and_userinfo_responses()
    {
        // A plain HttpClient reaches the fixture's authority on 127.0.0.1.
        var handler = new OidcProtocolHandler(new HttpClient());

        var disco = await handler.GetDiscoveryDocumentAsync(authority.Authority, true);
        Assert.Equal(authority.Authority + "/connect/token", disco.TokenEndpoint);

        using var tokenRequest = new ClientCredentialsTokenRequest
        {
            Address = disco.TokenEndpoint,
            ClientId = "service-client",
            ClientSecret = "service-secret",
            ClientCredentialStyle = ClientCredentialStyle.PostBody,
            Scope = "ac_am"
        };
        var token = await handler.RequestClientCredentialsTokenAsync(tokenRequest);
        Assert.Equal("service-client", AuthorityFixture.Claim(token.AccessToken, "client_id"));

        using var userInfoRequest = new UserInfoRequest { Address = disco.UserInfoEndpoint, Token = (await authority.SignInAsync("bob")).AccessToken };
        var userInfo = await handler.GetUserInfoAsync(userInfoRequest);
        Assert.Equal("bob@example.com", userInfo.Claims.Single(c => c.Type == "email").Value);
    }

    [Fact]
    public async Task A_failed_call_throws_with_the_response_body_inside()
    {
        var errorPage = "<html><body>Service unavailable</body></html>";
        // Every request gets a 500 with an HTML page, so the call never reaches the authority.
        var handler = new CountingHandler
        {
            Reply = _ => new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = new StringContent(errorPage) }
        };
        var protocol = new OidcProtocolHandler(new HttpClient(handler));

        var exception = await Assert.ThrowsAsync<OidcProtocolException>(() => protocol.GetDiscoveryDocumentAsync(authority.Authority, false));
        // The response body is carried as the inner exception's message.
        Assert.Equal(errorPage, exception.InnerException.Message);

        using var userInfoRequest = new UserInfoRequest { Address = authority.Authority + "/connect/userinfo", Token = "not-issued-here" };
        await Assert.ThrowsAsync<OidcProtocolException>(() => new OidcProtocolHandler(new HttpClient()).GetUserInfoAsync(userInfoRequest));
    }
}
