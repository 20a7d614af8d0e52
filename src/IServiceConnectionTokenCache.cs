/*
 * Per-audience token cache for service connections; null keys the default audience.
 */
namespace Melnovo.Connect.Sdk.Authentication;

public interface IServiceConnectionTokenCache
{
    bool Initialized(string? audienceId);

    bool Valid(string? audienceId);

    ConnectionToken Get(string? audienceId);

    void Set(ConnectionToken token, string? audienceId);
}
