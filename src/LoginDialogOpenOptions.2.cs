using IdentityModel.Client;

namespace Melnovo.Connect.Sdk.Authentication
{
    /// <summary>
    /// Data model representing the options available when using the <see cref="AuthorizationCodeConnection"/> to start login process
    /// </summary>
    public class LoginDialogOpenOptions
    {
        public LoginDialogOpenOptions()
        {
            Prompt = false;
            PromptContext = false;
            Disco = null;
        }

        /// <summary>
        /// Reuse a DiscoveryDocumentResponse instead of retrieving it again when preparing for login
        /// </summary>
        public DiscoveryDocumentResponse Disco { get; set; }

        /// <summary>
        /// Whether the OIDC prompt value should be login or not
        /// </summary>
        public bool Prompt { get; set; }

        /// <summary>
        /// Whether the OIDC prompt value should be connect_context or not
        /// </summary>
        public bool PromptContext { get; set; }

        /// <summary>
        /// Solution hint value to be added to the authorize uri as part of the auth code flow
        /// Will force the user to login with the specified solution preselected
        /// </summary>
        public string SolutionHint { get; set; }

        /// <summary>
        /// Account hint to force the user to select the specified account part of the auth code flow
        /// </summary>
        public string AccountHint { get; set; }

        /// <summary>
        /// Setting to <see langword="true"/> will force the solution and account hints,
        /// which will then automatically select the solution and account from the candidate list
        /// </summary>
        public bool ForceHints { get; set; }
    }
}
