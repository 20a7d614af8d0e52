/*
 * Keeps one token per audience key in memory, stored as ConnectionTokenSecure and converted back
 * to a plain ConnectionToken on each Get. A null audience maps to the key "Default", which the
 * parameterless overloads use. Each entry carries a deadline set five minutes before the token's
 * own expiry, and Valid compares the current local time against it. Replacing or clearing an entry
 * disposes the old secure token, and Dispose disposes every token that remains.
 */
using System;
using System.Collections.Generic;

namespace Melnovo.Connect.Sdk.Authentication
{
    public class DefaultConnectionTokenCache : IConnectionTokenCache, IServiceConnectionTokenCache, IDisposable
    {
        /// <summary>
        /// The key is the audience id; the pair holds the validity cutoff time and the secure
        /// token.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<DateTime, ConnectionTokenSecure>> _tokenCache =
            new Dictionary<string, KeyValuePair<DateTime, ConnectionTokenSecure>>();

        private bool _disposedValue;

        public ConnectionToken Get() => Get(null);

        public ConnectionToken Get(string audienceId)
        {
            audienceId = audienceId ?? "Default";
            if (!_tokenCache.TryGetValue(audienceId, out var tokenCacheItem))
            {
                return null;
            }
            // Each call builds a new ConnectionToken with the tokens decoded back to plain
            // strings.
            return tokenCacheItem.Value.ToConnectionToken();
        }

        public bool Initialized() => Initialized(null);

        public bool Initialized(string audienceId)
        {
            audienceId = audienceId ?? "Default";
            return _tokenCache.ContainsKey(audienceId);
        }

        public void Set(ConnectionToken token) => Set(token, null);

        public void Set(ConnectionToken token, string audienceId)
        {
            audienceId = audienceId ?? "Default";
            if (_tokenCache.TryGetValue(audienceId, out var tokenCacheItem))
            {
                tokenCacheItem.Value.Dispose();
                _tokenCache.Remove(audienceId);
            }
            // Passing null only removes and disposes the existing entry, so Initialized and Valid
            // then return false.
            if (token != null)
            {
                // E.g. a token expiring at 10:00 counts as valid only up to 09:55, leaving a
                // five-minute margin before expiry.
                _tokenCache[audienceId] = new KeyValuePair<DateTime, ConnectionTokenSecure>(
                    token.ExpiresAt.AddMinutes(-5), token.ToConnectionTokenSecure());
            }
        }

        public bool Valid() => Valid(null);

        public bool Valid(string audienceId)
        {
            audienceId = audienceId ?? "Default";
            if (_tokenCache.ContainsKey(audienceId))
            {
                return DateTime.Now <= _tokenCache[audienceId].Key;
            }
            return false;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    foreach (var cacheItem in _tokenCache)
                    {
                        cacheItem.Value.Value.Dispose();
                    }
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
