/*
 * Serializable exception with the standard constructors and no added state; the refresh-token
 * connection throws it when claim validation is on and the new access token has no Connect context
 * claims.
 */
using System;
using System.Runtime.Serialization;

namespace Melnovo.Connect.Sdk.Authentication
{
    [Serializable]
    public class MissingConnectClaimsException : Exception
    {
        public MissingConnectClaimsException()
        {
        }

        public MissingConnectClaimsException(string message) : base(message)
        {
        }

        public MissingConnectClaimsException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MissingConnectClaimsException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
