/*
 * Sends discovery, client-credentials token and userinfo requests through one HttpClient using
 * IdentityModel, and turns every null or failed response into an OidcProtocolException. Each
 * public method hands its call and two messages to OidcProtocolRequest, which awaits the call and
 * returns only successful responses.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;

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
            // The discovery policy sets only endpoint validation; every other policy setting keeps
            // IdentityModel's defaults. The request is disposed once the call completes.
            using var request = new DiscoveryDocumentRequest
            {
                Address = authority,
                Policy = new DiscoveryPolicy
                {
                    ValidateEndpoints = validateEndpoints
                }
            };

            return await OidcProtocolRequest(() => _httpClient.GetDiscoveryDocumentAsync(request),
                "Null response when retrieving OIDC Discovery Document",
                "Error retrieving the OIDC Discovery Document");
        }

        public async Task<TokenResponse> RequestClientCredentialsTokenAsync(ClientCredentialsTokenRequest request)
        {
            return await OidcProtocolRequest(() => _httpClient.RequestClientCredentialsTokenAsync(request),
                "Null response when retrieving OIDC Token using Client Credentials",
                "Error retrieving the OIDC Token using Client Credentials");
        }

        public async Task<UserInfoResponse> GetUserInfoAsync(UserInfoRequest request)
        {
            return await OidcProtocolRequest(() => _httpClient.GetUserInfoAsync(request),
                "Null response when retrieving User Info",
                "Failed to load the users profile.");
        }

        /// <summary>
        /// A null response throws with the null message. A failed response throws with the error
        /// message, and its inner exception carries the response body read as text, or a fixed note
        /// when there is no HTTP content. For example, a failed discovery fetch that returns an
        /// HTML error page surfaces that page's text in the inner exception.
        /// </summary>
        private static async Task<T> OidcProtocolRequest<T>(Func<Task<T>> request, string nullMessage, string errorMessage) where T : ProtocolResponse
        {
            var response = await request();

            if (response == null)
            {
                throw new OidcProtocolException(nullMessage);
            }

            if (response.IsError)
            {
                var errorReason = response.HttpResponse?.Content != null
                    ? await response.HttpResponse.Content.ReadAsStringAsync()
                    : "No error details available (HTTP response content is null)";
                throw new OidcProtocolException(errorMessage, new Exception(errorReason));
            }

            return response;
        }
    }
}
