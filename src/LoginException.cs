/*
 * Exception type for a failed login, with the standard empty, message, inner-exception and
 * serialization constructors.
 */
using System;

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

        /// <summary>
        /// Marked Obsolete, like the base Exception serialization constructor it calls.
        /// </summary>
        [Obsolete("Supress SYSLIB0051")]
        protected LoginException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
