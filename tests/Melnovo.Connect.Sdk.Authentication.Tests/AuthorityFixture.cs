/*
 * Starts the stand-in authority on a free 127.0.0.1 port for the tests that call it, and signs
 * users in there with the password grant, as a caller's login dialog does.
 */
using System.IdentityModel.Tokens.Jwt;
using IdentityModel.Client;
using Microsoft.AspNetCore.Builder;

namespace Melnovo.Connect.Sdk.Authentication.Tests;

/// <summary>
/// One instance is shared by every test class in the Authority collection, so the authority starts
/// once for all of them and those classes do not run in parallel.
/// </summary>
[CollectionDefinition(Name)]
public class AuthorityFixture : IAsyncLifetime, ICollectionFixture<AuthorityFixture>
{
    public const string Name = "Authority";
    private WebApplication _app;

    public string Authority { get; private set; }

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port; after StartAsync, Urls holds the one bound
        // address, and Single throws if there are more.
        _app = global::Authority.AuthorityApp.Create(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        Authority = _app.Urls.Single();
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    /// <summary>
    /// The client id and secret match the ones SignInAsync sends; validateMissingContextClaims is
    /// passed straight into the option.
    /// </summary>
    public AuthenticationOptions UserOptions(bool validateMissingContextClaims = false) => new AuthenticationOptions
    {
        Authority = Authority,
        ClientId = "desktop-client",
        ClientSecret = "desktop-secret",
        ValidateMissingContextClaims = validateMissingContextClaims
    };

    /// <summary>
    /// The password is the user name plus -password, so alice signs in with alice-password. An
    /// error response throws nothing here; its token fields come through as null.
    /// </summary>
    public async Task<ConnectionToken> SignInAsync(string user)
    {
        using var httpClient = new HttpClient();
        var response = await httpClient.RequestPasswordTokenAsync(new PasswordTokenRequest
        {
            Address = Authority + "/connect/token",
            ClientId = "desktop-client",
            ClientSecret = "desktop-secret",
            ClientCredentialStyle = ClientCredentialStyle.PostBody,
            Scope = "ac_am",
            UserName = user,
            Password = user + "-password"
        });
        return new ConnectionToken
        {
            AccessToken = response.AccessToken,
            IdentityToken = response.IdentityToken,
            RefreshToken = response.RefreshToken,
            ExpiresAt = DateTime.Now.AddSeconds(response.ExpiresIn)
        };
    }

    /// <summary>
    /// Storage holding the pair that a sign-in of the user gave.
    /// </summary>
    internal async Task<TestStorage> StoredAsync(string user)
    {
        // Each call signs in anew, so each storage holds its own unspent refresh token.
        var token = await SignInAsync(user);
        return new TestStorage { Value = new RefreshTokenStorageValue { RefreshToken = token.RefreshToken, AccessToken = token.AccessToken } };
    }

    /// <summary>
    /// Reads the token without checking its signature and returns the value of the one claim of
    /// that type; Single throws when that claim is missing or repeated.
    /// </summary>
    public static string Claim(string token, string type) =>
        new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.Single(c => c.Type == type).Value;
}
