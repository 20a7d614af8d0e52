/*
 * Lets a connection save its token state to persistent storage.
 */
namespace Melnovo.Connect.Sdk.Authentication;

public interface IRestorableConnection
{
    Task StoreAsync();
}
