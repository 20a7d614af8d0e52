/*
 * Carries the settings for opening a login dialog: an optional discovery document, flags that
 * force a login or a login at an active solution, solution and account hints, and whether hints go
 * into the authorization parameters.
 */
using IdentityModel.Client;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class LoginDialogOpenOptions
    {
        /// <summary>
        /// Both prompt flags start false and no discovery document is set. The hints and ForceHints
        /// keep their defaults of null and false.
        /// </summary>
        public LoginDialogOpenOptions()
        {
            Prompt = false;
            PromptContext = false;
            Disco = null;
        }

        /// <summary>
        /// Get or set the discovery document.
        /// </summary>
        public DiscoveryDocumentResponse Disco { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we force the login dialog to prompt for a login.
        /// </summary>
        public bool Prompt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we force the login dialog to prompt for a login at an active solution.
        /// </summary>
        public bool PromptContext { get; set; }

        /// <summary>
        /// Gets or sets the solution ID.
        /// </summary>
        public string SolutionHint { get; set; }

        /// <summary>
        /// Gets or sets the account ID.
        /// </summary>
        public string AccountHint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether context hints should be included in the authorization parameters.
        /// </summary>
        public bool ForceHints { get; set; }
    }
}
