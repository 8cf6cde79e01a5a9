/*
 * Returns the provider's vehicle families and keeps them in the shared memory cache for one hour
 * under a fixed key. Each call first reads the cache and queries the provider only on a miss, then
 * stores the new list.
 */
using Microsoft.Extensions.Caching.Memory;
using Zalrador.Core.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrador.Core.Services.Vehicles
{
    public class InfocarDataService : IInfocarDataService
    {
        private IInfocarDataProvider _dataProvider;
        private IMemoryCache _Cache;
        private MemoryCacheEntryOptions _cacheOptions;
        /// <summary>
        /// Holds the list from the most recent call only; every call overwrites it from the cache.
        /// </summary>
        private List<InfocarFamilies> _families;
        private string CACHE_KEY = "InfocarData";
        public InfocarDataService(IMemoryCache cache, IInfocarDataProvider dataProvider)
        {
            _Cache = cache;
            _dataProvider = dataProvider;
            _cacheOptions = new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1) // Cache data for 60 minutes
            };
        }
        public List<InfocarFamilies> GetAllFamilies()
        {
            _families = _Cache.Get<List<InfocarFamilies>>(CACHE_KEY);
            if (_families == null)
            {
                _families = _dataProvider.GetAllFamilies().ToList();
                _Cache.Set(CACHE_KEY, _families, _cacheOptions);
            }
            // The list returned is the same instance held in the cache, so changes a caller makes
            // to it are seen by later callers until the entry expires.
            return _families;
        }

    }
}
