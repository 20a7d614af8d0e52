/*
 * Thrown by RefreshTokenConnection when ValidateMissingContextClaims is on and a renewed access
 * token carries no platform context claims. It has only the standard constructors.
 */
using System;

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
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
