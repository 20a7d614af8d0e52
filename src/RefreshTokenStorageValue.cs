/*
 * Refresh and access token pair written to and read from refresh-token storage.
 */
namespace Melnovo.Connect.Sdk.Authentication
{
    public class RefreshTokenStorageValue
    {
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
    }
}
