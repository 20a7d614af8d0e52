/*
 * Wraps three IdentityModel HttpClient calls, for discovery, client-credentials tokens and user
 * info, in one helper that turns a null or error response into an OidcProtocolException, so
 * callers only receive successful responses. The connection classes create one over their
 * HttpClient and fetch the discovery document first to find the endpoint they need.
 */
using IdentityModel.Client;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class OidcProtocolHandler
    {
        private readonly HttpClient _httpClient;

        public OidcProtocolHandler(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<DiscoveryDocumentResponse> GetDiscoveryDocumentAsync(string authority, bool validateEndpoints)
        {
            // ValidateEndpoints true makes the discovery policy reject endpoints that do not match
            // the authority; the request is disposed once the call completes.
            using var request = new DiscoveryDocumentRequest
            {
                Address = authority,
                Policy = new DiscoveryPolicy
                {
                    ValidateEndpoints = validateEndpoints
                }
            };
            return await OidcProtocolRequest(
                () => _httpClient.GetDiscoveryDocumentAsync(request),
                "Null response when retrieving OIDC Discovery Document",
                "Error retrieving the OIDC Discovery Document");
        }

        public async Task<TokenResponse> RequestClientCredentialsTokenAsync(ClientCredentialsTokenRequest request)
        {
            return await OidcProtocolRequest(
                () => _httpClient.RequestClientCredentialsTokenAsync(request),
                "Null response when retrieving OIDC Token using Client Credentials",
                "Error retrieving the OIDC Token using Client Credentials");
        }

        public async Task<UserInfoResponse> GetUserInfoAsync(UserInfoRequest request)
        {
            return await OidcProtocolRequest(
                () => _httpClient.GetUserInfoAsync(request),
                "Null response when retrieving User Info",
                "Failed to load the users profile.");
        }

        /// <summary>
        /// The call arrives as a delegate so one null and error check serves all three response
        /// types.
        /// </summary>
        private static async Task<T> OidcProtocolRequest<T>(System.Func<Task<T>> request, string nullMessage, string errorMessage)
            where T : ProtocolResponse
        {
            var response = await request();
            if (response == null)
            {
                throw new OidcProtocolException(nullMessage);
            }
            if (response.IsError)
            {
                // The inner exception is taken from response.Exception, so any exception the
                // library captured for the call is kept.
                throw new OidcProtocolException(errorMessage, response.Exception);
            }

            return response;
        }
    }
}
