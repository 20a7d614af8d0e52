/*
 * OIDC request failure exception deriving from ConnectSdkHttpException. Beyond the standard
 * constructors, two forward an HttpStatusCode to the base type; the refresh connection uses one to
 * report the HTTP reason and status of a failed token request.
 */
using Melnovo.Connect.Sdk.Core;
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Melnovo.Connect.Sdk.Authentication
{
    [Serializable]
    public class OidcProtocolException : ConnectSdkHttpException
    {
        public OidcProtocolException()
        {
        }

        public OidcProtocolException(string message) : base(message)
        {
        }

        public OidcProtocolException(string message, Exception inner) : base(message, inner)
        {
        }

        public OidcProtocolException(string message, HttpStatusCode statusCode) : base(message, statusCode)
        {
        }

        public OidcProtocolException(string message, Exception innerException, HttpStatusCode statusCode)
            : base(message, innerException, statusCode)
        {
        }

        protected OidcProtocolException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
