/*
 * What a caller hands in to the library: a login dialog, refresh-token storage and a logger, kept
 * small and recording their calls; plus an HTTP handler that counts requests and can answer in the
 * authority's place.
 */
using IdentityModel.Client;
using Melnovo.Connect.Sdk.Core;

namespace Melnovo.Connect.Sdk.Authentication.Tests;

internal class TestLogger : IConnectLogger
{
    public void LogDebug(string message) { }

    public void LogInformation(string message) { }
}

internal class TestStorage : IRefreshTokenStorage
{
    public RefreshTokenStorageValue Value { get; set; }
    public int Loads { get; private set; }

    public Task<RefreshTokenStorageValue> LoadAsync()
    {
        Loads++;
        return Task.FromResult(Value);
    }

    public Task SaveAsync(RefreshTokenStorageValue value)
    {
        Value = value;
        return Task.CompletedTask;
    }

    public Task DeleteAsync()
    {
        Value = null;
        return Task.CompletedTask;
    }
}

/// <summary>
/// Signs User in at the authority; a null User cancels the dialog, which gives back null.
/// </summary>
internal class TestLoginDialog(AuthorityFixture authority) : ILoginDialog
{
    public string User { get; set; } = "alice";
    public List<DiscoveryDocumentResponse> OpenedWithDisco { get; } = new();
    public List<LoginDialogOpenOptions> OpenedWithOptions { get; } = new();
    public int Logouts { get; private set; }
    public ConnectionToken LastToken { get; private set; }

    public Task<ConnectionToken> OpenAsync() => OpenAsync(false, null);

    public Task<ConnectionToken> OpenAsync(bool prompt) => OpenAsync(prompt, null);

    public Task<ConnectionToken> OpenAsync(bool prompt, DiscoveryDocumentResponse disco)
    {
        OpenedWithDisco.Add(disco);
        return SignInAsync();
    }

    public Task<ConnectionToken> OpenAsync(LoginDialogOpenOptions options)
    {
        OpenedWithOptions.Add(options);
        return SignInAsync();
    }

    private async Task<ConnectionToken> SignInAsync() => LastToken = User == null ? null : await authority.SignInAsync(User);

    public Task LogoutAsync(IUserConnection connection) => LogoutAsync(connection, false);

    public Task LogoutAsync(IUserConnection connection, bool confirm)
    {
        Logouts++;
        return Task.CompletedTask;
    }
}

internal class CountingHandler() : DelegatingHandler(new HttpClientHandler())
{
    public int Requests { get; private set; }

    /// <summary>
    /// Answers in the authority's place when it gives a response.
    /// </summary>
    public Func<HttpRequestMessage, HttpResponseMessage> Reply { get; set; }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Requests++;
        return Reply?.Invoke(request) ?? await base.SendAsync(request, cancellationToken);
    }
}
