/*
 * Serializable exception type with the standard parameterless, message, message-with-inner and
 * serialization constructors, each passing its arguments straight to Exception with no added
 * state.
 */
using System;
using System.Runtime.Serialization;

namespace Melnovo.Connect.Sdk.Authentication
{
    [Serializable]
    public class LoginException : Exception
    {
        public LoginException()
        {
        }

        public LoginException(string message) : base(message)
        {
        }

        public LoginException(string message, Exception inner) : base(message, inner)
        {
        }

        protected LoginException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
