/*
 * Wraps an access token supplied by the caller and hands it back unchanged on every request, with
 * no expiry check or renewal.
 */
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class AccessTokenConnection : BaseConnection
    {

        private readonly string _accessToken;

        public AccessTokenConnection(string accessToken)
        {
            _accessToken = accessToken;
        }

        public override Task<string> GetAccessTokenAsync()
        {
            return Task.FromResult(_accessToken);
        }
    }
}
