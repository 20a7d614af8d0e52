/*
 * User connection that also exposes the signed-in user, the end-session URL, logout and the
 * current token details.
 */
namespace Melnovo.Connect.Sdk.Authentication;

using System.Security.Claims;

public interface IUserConnection : IConnection, IRestorableConnection
{
    Task<Uri> GetEndSessionUrlAsync(bool confirm);

    Task<Uri> GetEndSessionUrlAsync();

    Task<ClaimsPrincipal> GetUserAsync();

    Task LogoutAsync();

    ConnectionToken GetCurrentConnectionDetails();
}
