/*
 * Exception type for an invalid audience. It offers the standard empty, message,
 * message-with-inner and serialization constructors and adds no state of its own.
 */
using System;

namespace Melnovo.Connect.Sdk.Authentication
{
    [Serializable]
    public class InvalidAudienceException : Exception
    {
        public InvalidAudienceException()
        {
        }

        public InvalidAudienceException(string message) : base(message)
        {
        }

        public InvalidAudienceException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidAudienceException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
