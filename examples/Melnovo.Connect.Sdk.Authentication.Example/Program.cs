/*
 * The library's one short example: a service token, then a user signed in through a console login
 * dialog, with the user's claims, storage and the sign-out link. Start the stand-in authority
 * first, then run: dotnet run --project examples/Melnovo.Connect.Sdk.Authentication.Example -- http://127.0.0.1:5080
 */
using IdentityModel.Client;
using Melnovo.Connect.Sdk.Authentication;
using Melnovo.Connect.Sdk.Core;

// Runs both sign-in paths against the authority given as the first argument, or a local default. A
// service connection fetches a client-credentials token and prints its authorization header. A
// user connection then opens the console login dialog, prints the user's name and roles, calls
// StoreAsync on in-memory storage, prints the sign-out link and logs out. One HttpClient serves
// every call. A LoginException on the user path ends the run with only its type name printed.
var authority = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
using var httpClient = new HttpClient();

// 1. A service's own token, for the default audience.
var serviceOptions = new AuthenticationOptions { Authority = authority, ClientId = "service-client", ClientSecret = "service-secret" };
// The service gets its own token cache, apart from the user's, so their cached tokens stay
// separate.
var service = new ServiceToServiceConnection(serviceOptions, httpClient, new DefaultConnectionTokenCache(), new ConsoleLogger());
Console.WriteLine("Service authorization header: " + await service.GetAuthorizationHeaderAsync());

// 2. A user, signed in through the console dialog.
var userOptions = new AuthenticationOptions { Authority = authority, ClientId = "desktop-client", ClientSecret = "desktop-secret" };
// The dialog gets the same options, so it signs in as the same client with the same scopes the
// connection was given.
var user = new UserConnection(userOptions, httpClient, new ConsoleLoginDialog(userOptions, httpClient), new MemoryRefreshTokenStorage(), new DefaultConnectionTokenCache());
try
{
    var principal = await user.GetUserAsync();
    // Roles are the claims whose type is the first identity's RoleClaimType, whatever claim type
    // that identity names.
    var roles = principal.FindAll(principal.Identities.First().RoleClaimType).Select(c => c.Value);
    Console.WriteLine($"Signed in as {principal.Identity.Name}, roles: {string.Join(", ", roles)}");
    await user.StoreAsync();
    Console.WriteLine("Sign-out link: " + await user.GetEndSessionUrlAsync());
    await user.LogoutAsync();
}
catch (LoginException ex)
{
    Console.WriteLine($"Sign-in failed ({ex.GetType().Name}).");
}

/// <summary>
/// Debug messages are dropped; information messages go to the console with an [info] prefix.
/// </summary>
class ConsoleLogger : IConnectLogger
{
    public void LogDebug(string message) { }

    public void LogInformation(string message) => Console.WriteLine("[info] " + message);
}

/// <summary>
/// Keeps one value in memory for the life of the process; LoadAsync gives null before any save or
/// after DeleteAsync.
/// </summary>
class MemoryRefreshTokenStorage : IRefreshTokenStorage
{
    private RefreshTokenStorageValue _value;

    public Task<RefreshTokenStorageValue> LoadAsync() => Task.FromResult(_value);

    public Task SaveAsync(RefreshTokenStorageValue value) { _value = value; return Task.CompletedTask; }

    public Task DeleteAsync() { _value = null; return Task.CompletedTask; }
}

/// <summary>
/// Asks for a user name and password and signs in with the password grant; null when refused.
/// </summary>
class ConsoleLoginDialog(AuthenticationOptions options, HttpClient httpClient) : ILoginDialog
{
    public Task<ConnectionToken> OpenAsync() => OpenAsync(false, null);

    public Task<ConnectionToken> OpenAsync(bool prompt) => OpenAsync(prompt, null);

    public Task<ConnectionToken> OpenAsync(LoginDialogOpenOptions openOptions) => OpenAsync(openOptions.Prompt, openOptions.Disco);

    /// <summary>
    /// Fetches discovery only when no document was passed in, then reads the name and password from
    /// the console and requests a password-grant token.
    /// </summary>
    public async Task<ConnectionToken> OpenAsync(bool prompt, DiscoveryDocumentResponse disco)
    {
        disco ??= await httpClient.GetDiscoveryDocumentAsync(options.Authority);
        Console.Write("User name: ");
        var userName = Console.ReadLine();
        Console.Write("Password: ");
        var password = Console.ReadLine();
        var response = await httpClient.RequestPasswordTokenAsync(new PasswordTokenRequest
        {
            Address = disco.TokenEndpoint,
            ClientId = options.ClientId,
            ClientSecret = options.ClientSecret,
            ClientCredentialStyle = ClientCredentialStyle.PostBody,
            Scope = string.Join(" ", options.Scopes),
            UserName = userName,
            Password = password
        });
        if (response.IsError) return null;
        // ExpiresAt is local time, now plus expires_in seconds: 3600 gives one hour from now.
        return new ConnectionToken
        {
            AccessToken = response.AccessToken,
            IdentityToken = response.IdentityToken,
            RefreshToken = response.RefreshToken,
            ExpiresAt = DateTime.Now.AddSeconds(response.ExpiresIn)
        };
    }

    public Task LogoutAsync(IUserConnection connection) => LogoutAsync(connection, false);

    /// <summary>
    /// Ends no session itself; it only prints the connection's end-session link, passing confirm
    /// on.
    /// </summary>
    public async Task LogoutAsync(IUserConnection connection, bool confirm) =>
        Console.WriteLine("Signed out; end the session at: " + await connection.GetEndSessionUrlAsync(confirm));
}
