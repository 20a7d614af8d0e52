/*
 * Thrown by RefreshTokenConnection when no token is cached, the cached token has no refresh token,
 * or the token endpoint rejects the refresh token.
 */
using System;

namespace Melnovo.Connect.Sdk.Authentication
{
	[Serializable]
    public class RefreshTokenException : Exception
    {
        public RefreshTokenException()
        {
        }

        public RefreshTokenException(string message) : base(message)
        {
        }

        public RefreshTokenException(string message, Exception inner) : base(message, inner)
        {
        }

        protected RefreshTokenException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
