/*
 * Turns whatever access token a subclass supplies into a Bearer authorization header value,
 * awaiting the token first.
 */
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public abstract class BaseConnection : IConnection
    {
        public abstract Task<string> GetAccessTokenAsync();
        public async Task<string> GetAuthorizationHeaderAsync()
        {
            var accessToken = await GetAccessTokenAsync();
            return $"{AuthenticationConstants.Bearer} {accessToken}";
        }
    }
}
