using System.Collections.Generic;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class AuthenticationOptions
    {
        public AuthenticationOptions()
        {
            Scopes = new List<string> { "ac_am" };
            Audience = "https://api.connect.melnovo.com";
            EndSessionPath = "v2/logout";
        }

        public string Authority { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public IEnumerable<string> Scopes { get; set; }

        public string Audience { get; set; }

        public Dictionary<string, string> AdditionalAudiences { get; set; }

        public Dictionary<string, IEnumerable<string>> AdditionalScopes { get; set; }

        public string EndSessionPath { get; set; }

        public string AccountAccessToken { get; set; }

        /// <summary>
        /// Version 2 of the .Net SDK is no longer enforcing the client to have the ConnectContext claims,
        /// this is to support access to identities (users and systems) that do not have access to
        /// solutions, e.g. admins
        /// </summary>
        public bool ValidateMissingContextClaims { get; set; }

        /// <summary>
        /// <para>
        /// Whether to validate Discovery Document updates to the Endpoints enable, if set to <see langword="true"/>
        /// then the OIDC identity endpoint returned in discovery document must match the specified
        /// <see cref="Authority"/>.
        /// </para>
        /// <para>Set to <see langword="false"/> to disable validation and allow the updated endpoints to be used.</para>
        /// <para>NOTE: This only affects the OIDC discovery document retrieved. Once endpoints have been retrieved this property is not used.</para>
        /// </summary>
        public bool ValidateEndpointsInDisoveryDocument { get; set; }
    }
}
