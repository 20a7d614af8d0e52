/*
 * Contract for anything that can supply an access token and the matching authorization header
 * value.
 */
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public interface IConnection
    {
		Task<string> GetAccessTokenAsync();
		Task<string> GetAuthorizationHeaderAsync();
    }
}
