/*
 * Common contract for getting an access token or a ready authorization header.
 */
namespace Melnovo.Connect.Sdk.Authentication;

public interface IConnection
{
    Task<string> GetAccessTokenAsync();

    Task<string> GetAuthorizationHeaderAsync();
}
