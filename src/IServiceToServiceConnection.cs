/*
 * Service connection that can also target other audiences, by configured id or by explicit
 * audience and scopes.
 */
namespace Melnovo.Connect.Sdk.Authentication;

public interface IServiceToServiceConnection : IConnection
{
    Task<string> GetAccessTokenAsync(string audienceId);

    Task<string> GetAuthorizationHeaderAsync(string audienceId);

    Task<string> GetAccessTokenAsync(string audience, string scopes);
}
