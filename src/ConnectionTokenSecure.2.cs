/*
 * Holds the access, identity and refresh tokens as SecureString values with an expiry time, and
 * disposes all three together through the standard dispose pattern.
 */
using System;
using System.Security;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class ConnectionTokenSecure : IDisposable
    {
        private bool _disposedValue;

        public ConnectionTokenSecure()
        {
            // Without an explicit value, the expiry is the moment of construction.
            ExpiresAt = DateTime.Now;
        }

        public SecureString AccessToken { get; set; }

        public SecureString IdentityToken { get; set; }

        public SecureString RefreshToken { get; set; }

        public DateTime ExpiresAt { get; set; }

        /// <summary>
        /// Only the first call does any work; with disposing false it skips the SecureString fields
        /// and only marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    AccessToken?.Dispose();
                    IdentityToken?.Dispose();
                    RefreshToken?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
