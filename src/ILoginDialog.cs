/*
 * Interactive sign-in and sign-out; callers treat a null token as a failed login.
 */
namespace Melnovo.Connect.Sdk.Authentication;

using IdentityModel.Client;
using System.Threading.Tasks;

public interface ILoginDialog
{
    Task LogoutAsync(IUserConnection connection);

    Task LogoutAsync(IUserConnection connection, bool confirm);

    Task<ConnectionToken> OpenAsync();

    Task<ConnectionToken> OpenAsync(bool prompt);

    /// <summary>
    /// Receives a discovery document the caller already fetched, or null.
    /// </summary>
    Task<ConnectionToken> OpenAsync(bool prompt, DiscoveryDocumentResponse disco);

    Task<ConnectionToken> OpenAsync(LoginDialogOpenOptions options);
}
