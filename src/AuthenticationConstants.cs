/*
 * Shared names: the id that selects the default audience, and the authorization scheme prefix.
 */
namespace Melnovo.Connect.Sdk.Authentication;

public static class AuthenticationConstants
{
    public const string DefaultAudienceId = "Default";

    public const string Bearer = "Bearer";
}
