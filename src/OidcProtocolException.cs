/*
 * Exception for failed OIDC protocol calls. It derives from the SDK's HTTP exception so it can
 * also carry an HTTP status code. OidcProtocolHandler raises it with the response body as the
 * inner exception, and RefreshTokenConnection adds the status code as well.
 */
using System;
using System.Net;

namespace Melnovo.Connect.Sdk.Authentication
{
    [Serializable]
    public class OidcProtocolException : Core.ConnectSdkHttpException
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

        public OidcProtocolException(string message, Exception innerException, HttpStatusCode statusCode) : base(message, innerException, statusCode)
        {
        }

        protected OidcProtocolException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
