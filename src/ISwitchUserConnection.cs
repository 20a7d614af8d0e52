/*
 * Reopens sign-in to change context, user, account or solution, each returning the new access
 * token.
 */
namespace Melnovo.Connect.Sdk.Authentication;

public interface ISwitchUserConnection
{
    Task<string> SwitchUserContextAsync();

    Task<string> SwitchUserAsync();

    Task<string> SwitchToAccountAsync(string hint, bool force = false);

    Task<string> SwitchToSolutionAsync(string hint, bool force = false);
}
