/*
 * Builds a fixed-token connection from the options' AccountAccessToken and returns that same token
 * every time it is asked.
 */
using System;
using System.Threading.Tasks;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class AccountAccessTokenConnection : AccessTokenConnection
    {
        private readonly string _accountAccessToken;
        /// <summary>
        /// The base call uses options?. so that a null options object reaches the explicit
        /// ArgumentNullException below instead of failing early with a NullReferenceException.
        /// </summary>
        public AccountAccessTokenConnection(AuthenticationOptions options) : base(options?.AccountAccessToken)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (string.IsNullOrWhiteSpace(options.AccountAccessToken))
                throw new ArgumentException(nameof(options.AccountAccessToken));

            _accountAccessToken = options.AccountAccessToken;
        }

        public override Task<string> GetAccessTokenAsync()
        {
            return Task.FromResult(_accountAccessToken);
        }
    }
}
