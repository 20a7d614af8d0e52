/*
 * Holds the sign-in settings: the authority, client credentials, requested scopes and audience,
 * the sign-out path, an optional fixed account token, and two validation switches.
 */
using System.Collections.Generic;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class AuthenticationOptions
    {
        /// <summary>
        /// The defaults give one scope, a default audience and a relative sign-out path. Authority
        /// and ClientId have no default, and user connections reject them when they are blank.
        /// </summary>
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
        public bool ValidateMissingContextClaims { get; set; }
        public bool ValidateEndpointsInDisoveryDocument { get; set; }
    }
}
