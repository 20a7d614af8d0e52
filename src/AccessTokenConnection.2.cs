/*
 * Returns a fixed access token supplied at construction on every request, with no expiry check,
 * refresh or network call.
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

        public override Task<string> GetAccessTokenAsync() => Task.FromResult(_accessToken);
    }
}
