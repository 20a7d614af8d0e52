/*
 * Keeps one token per audience in a dictionary. Each token is stored as a ConnectionTokenSecure
 * next to a validity deadline five minutes before its expiry. A null audience maps to the key
 * Default, which the parameterless overloads use. Set disposes and replaces any old entry, Get
 * rebuilds a plain ConnectionToken on each call, and Valid compares the local time with the
 * deadline. Disposing the cache disposes every stored secure token.
 */
using System;
using System.Collections.Generic;

namespace Melnovo.Connect.Sdk.Authentication
{
    /// <summary>
    /// Default implementation of the authentication token cache
    /// </summary>
    public class DefaultConnectionTokenCache : IConnectionTokenCache, IServiceConnectionTokenCache, IDisposable
    {
        private bool _disposedValue;
        /// <summary>
        /// Keyed by audience id. Each pair holds the deadline after which Valid returns false, and
        /// the protected token.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<DateTime, ConnectionTokenSecure>> _tokenCache = new Dictionary<string, KeyValuePair<DateTime, ConnectionTokenSecure>>();

        /// <summary>
        /// Gets the token from the audience.
        /// </summary>
        public ConnectionToken Get()
        {
            return Get(null);
        }

        /// <summary>
        /// Gets the token for a specific audience.
        /// </summary>
        /// <param name="audienceId">The audience identifier.</param>
        public ConnectionToken Get(string audienceId)
        {
            audienceId = audienceId ?? AuthenticationConstants.DefaultAudienceId;

            if (!_tokenCache.TryGetValue(audienceId, out var token))
            {
                return null;
            }

            // Each call converts the secure strings back into a new plain ConnectionToken, so
            // changing the returned object never alters the cache.
            return token.Value.ToConnectionToken();
        }

        /// <summary>
        /// Determine is the token cache has been initialized.
        /// </summary>
        /// <returns>true if the token cache has been set; otherwise, false.</returns>
        public bool Initialized()
        {
            return Initialized(null);
        }

        /// <summary>
        /// Determine is the token cache has been initialized for a specific audience.
        /// </summary>
        /// <param name="audienceId">The audience identifier.</param>
        /// <returns>true if the token cache has been set for the audience; otherwise, false.</returns>
        public bool Initialized(string audienceId)
        {
            audienceId = audienceId ?? AuthenticationConstants.DefaultAudienceId;
            // Initialized only means an entry exists; that entry may already be past its deadline.
            return _tokenCache.ContainsKey(audienceId);
        }

        /// <summary>
        /// Sets the token.
        /// </summary>
        /// <param name="token">The token.</param>
        public void Set(ConnectionToken token)
        {
            Set(token, null);
        }

        /// <summary>
        /// Sets the token for a specific audience.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="audienceId">The audience identifier.</param>
        public void Set(ConnectionToken token, string audienceId)
        {
            audienceId = audienceId ?? AuthenticationConstants.DefaultAudienceId;

            // Any old entry is disposed and removed first, so Set(null) simply clears the
            // audience.
            if (_tokenCache.TryGetValue(audienceId, out var connectionTokenSecure))
            {
                connectionTokenSecure.Value.Dispose();
                _tokenCache.Remove(audienceId);
            }

            if (token != null)
            {
                // The deadline is ExpiresAt minus five minutes. For example, a token that expires
                // in 60 minutes stays valid for 55. A ConnectionToken built without setting
                // ExpiresAt gets a deadline five minutes in the past, so it is never valid.
                _tokenCache[audienceId] = new KeyValuePair<DateTime, ConnectionTokenSecure>(token.ExpiresAt.AddMinutes(-5), token.ToConnectionTokenSecure());
            }
        }

        /// <summary>
        /// Determine if the cached token is valid.
        /// </summary>
        /// <returns>true if the token is valid; otherwise, false.</returns>
        public bool Valid()
        {
            return Valid(null);
        }

        /// <summary>
        /// Determine if the cached token  for specific audience is valid.
        /// </summary>
        /// <param name="audienceId">The audience identifier.</param>
        /// <returns>true if the token is valid; otherwise, false.</returns>
        public bool Valid(string audienceId)
        {
            audienceId = audienceId ?? AuthenticationConstants.DefaultAudienceId;

            if (_tokenCache.ContainsKey(audienceId))
            {
                // Valid while the current time is at or before the deadline; the deadline instant
                // itself still counts as valid.
                return !(DateTime.Now > _tokenCache[audienceId].Key);
            }

            return false;
        }

        /// <summary>
        /// Disposes each stored secure token once. The entries themselves remain in the dictionary
        /// afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    foreach (var kvPair in _tokenCache)
                    {
                        kvPair.Value.Value.Dispose();
                    }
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
