/*
 * Token cache for user connections; uninitialized means sign in, invalid means refresh.
 */
namespace Melnovo.Connect.Sdk.Authentication;

public interface IConnectionTokenCache
{
    bool Initialized();

    bool Valid();

    ConnectionToken Get();

    void Set(ConnectionToken token);
}
