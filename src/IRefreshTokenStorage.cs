/*
 * Persists the refresh and access token pair between sessions.
 */
namespace Melnovo.Connect.Sdk.Authentication;

public interface IRefreshTokenStorage
{
    Task<RefreshTokenStorageValue> LoadAsync();

    Task SaveAsync(RefreshTokenStorageValue value);

    Task DeleteAsync();
}
