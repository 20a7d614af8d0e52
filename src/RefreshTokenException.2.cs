/*
 * Serializable exception with the standard constructors; the refresh-token connection throws it
 * when no token is cached, the cached one lacks a refresh token, or the server reports
 * invalid_grant or unauthorized.
 */
using System;
using System.Runtime.Serialization;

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
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
