/*
 * Base exception for failed HTTP calls made by the SDK. It offers the standard constructors, plus
 * ones that keep the HTTP status code, which callers read from StatusCode.
 */
using System;
using System.Net;

namespace Melnovo.Connect.Sdk.Core
{
    [Serializable]
    public class ConnectSdkHttpException : Exception
    {
        public ConnectSdkHttpException()
        {
        }

        public ConnectSdkHttpException(string message) : base(message)
        {
        }

        public ConnectSdkHttpException(string message, Exception inner) : base(message, inner)
        {
        }

        public ConnectSdkHttpException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public ConnectSdkHttpException(string message, Exception innerException, HttpStatusCode statusCode) : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        protected ConnectSdkHttpException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }

        /// <summary>
        /// The status of the failed response, or null when none was given.
        /// </summary>
        public HttpStatusCode? StatusCode { get; }
    }
}
