/*
 * Supplies the account access token from the options as a fixed bearer token, and rejects null
 * options or a blank token when constructed.
 */
using System;
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class AccountAccessTokenConnection : AccessTokenConnection
    {
        private readonly string _aat;

        /// <summary>
        /// The null-conditional lets null options reach the base constructor, so the check below
        /// can throw ArgumentNullException rather than a NullReferenceException.
        /// </summary>
        public AccountAccessTokenConnection(AuthenticationOptions options) : base(options?.AccountAccessToken)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            if (string.IsNullOrWhiteSpace(options.AccountAccessToken))
            {
                throw new ArgumentException(nameof(options.AccountAccessToken));
            }
            _aat = options.AccountAccessToken;
        }

        public override Task<string> GetAccessTokenAsync() => Task.FromResult(_aat);
    }
}
