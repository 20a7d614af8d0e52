/*
 * Serializable exception with the usual message, inner-exception and serialization constructors;
 * the service connection throws it when an audience id has no configured audience.
 */
using System;
using System.Runtime.Serialization;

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
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
