/*
 * Refresh and access token pair saved to, and reloaded from, refresh-token storage.
 */
namespace Melnovo.Connect.Sdk.Authentication
{
    public class RefreshTokenStorageValue
    {
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
    }
}
