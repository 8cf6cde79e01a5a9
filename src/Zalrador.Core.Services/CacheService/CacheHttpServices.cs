/*
 * Wraps IMemoryCache and records each key written through Set in a static registry shared by all
 * instances under one lock. The two-argument Set gives entries an absolute expiry from
 * configuration, while the other overload takes the caller's options. Prefix removal and Clear
 * iterate a snapshot of the registry and remove the matching entries from the memory cache. Keys
 * are never dropped from the registry, so it can list keys whose entries have expired or been
 * removed.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrador.Core.Services.CacheService
{
    public class CacheHttpServices : ICacheHandler
    {
        private IMemoryCache _cache;
        private MemoryCacheEntryOptions _cacheOptions;
        private static Dictionary<string, string> _allKeys;
        private static readonly object _allKeysLock = new object();

        public CacheHttpServices(IOptionsSnapshot<CacheServicesOptions> options, IMemoryCache memoryCache)
        {
            // The registry is static, so only the first instance creates it; the lock stops two
            // constructors from both creating it.
            lock (_allKeysLock)
            {
                if (_allKeys == null)
                {
                    _allKeys = new Dictionary<string, string>();
                }
            }
            _cache = memoryCache;
            // CacheServerDurationInMinutes becomes an absolute expiry; for example, 30 makes
            // entries expire 30 minutes after they are set.
            _cacheOptions = new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = new TimeSpan(0, options.Value.CacheServerDurationInMinutes, 0)
            };
        }

        public T Get<T>(string key)
        {
            return _cache.Get<T>(key);
        }

        public T Set<T>(string key, T data)
        {
            lock (_allKeysLock)
            {
                if (!_allKeys.ContainsKey(key))
                {
                    _allKeys.Add(key, key);
                }
            }
            return _cache.Set(key, data, _cacheOptions);
        }

        public T Set<T>(string key, T data, MemoryCacheEntryOptions memoryCacheEntryOptions)
        {
            lock (_allKeysLock)
            {
                if (!_allKeys.ContainsKey(key))
                {
                    _allKeys.Add(key, key);
                }
            }
            return _cache.Set(key, data, memoryCacheEntryOptions);
        }

        public bool IsStaleCache(string context, string id)
        {
            // Reports fresh for every context and id, so callers refetch only when an entry is
            // missing.
            return false;
        }

        public void Remove(string key)
        {
            try
            {
                _cache.Remove(key);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Example: prefix BANNERS removes BANNERS_12 and BANNERS_40, while a blank prefix removes
        /// nothing; exceptions are swallowed.
        /// </summary>
        public void RemoveEntriesThatStartWithKeyPrefix(string keyPrefix)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(keyPrefix))
                {
                    List<string> allKeys = GetAllKeys();

                    foreach (var key in allKeys)
                    {
                        if (key.StartsWith(keyPrefix))
                        {
                            _cache.Remove(key);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        public void Clear()
        {
            var allKeys = GetAllKeys();
            foreach (var key in allKeys)
            {
                // Each removal has its own try, so one failure does not stop the rest.
                try
                {
                    _cache.Remove(key);
                }
                catch
                {

                }
            }
        }

        public List<string> GetAllKeys()
        {
            lock (_allKeysLock)
            {
                // Returns a copy taken under the lock, so callers can iterate while other threads
                // keep adding keys.
                return _allKeys.Keys.ToList();
            }
        }
    }
}
