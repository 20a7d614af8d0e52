/*
 * Holds the same token set as ConnectionToken, but as SecureString values, and disposes the three
 * strings when it is disposed.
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
            ExpiresAt = DateTime.Now;
        }

        public SecureString AccessToken { get; set; }
        public SecureString IdentityToken { get; set; }
        public SecureString RefreshToken { get; set; }
        public DateTime ExpiresAt { get; set; }

        /// <summary>
        /// The flag makes repeated Dispose calls do nothing. The strings are disposed only on the
        /// disposing path, and any of them may be null.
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
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
