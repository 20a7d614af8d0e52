/*
 * Adds user-level operations to a connection: sign-out links with or without confirmation, the
 * current tokens, the user's claims and logout, plus the members of IRestorableConnection.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public interface IUserConnection : IConnection, IRestorableConnection
    {
        Task<Uri> GetEndSessionUrlAsync();
        ConnectionToken GetCurrentConnectionDetails();
        Task<ClaimsPrincipal> GetUserAsync();
        Task<Uri> GetEndSessionUrlAsync(bool confirm);
        Task LogoutAsync();
    }
}
