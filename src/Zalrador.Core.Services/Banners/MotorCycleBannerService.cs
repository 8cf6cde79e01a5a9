/*
 * Fetches a tenant's motorcycle banners as JSON over HTTP, sorts them by node_sortOrder and stores
 * them in the shared cache under MCBANNERS_ plus the tenant ID. GetBanners serves the cached list
 * and calls FetchAndCache only when the entry is missing or reported stale, with no further
 * filtering.
 */
using dratatro.umbraco.ModelsStandard.Banner;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using System;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Banners
{
    public class MotorCycleBannerService : IMotorCycleBannerService
    {
        private ICacheHandler _cache;
        private readonly string CONTEXT = "MCBANNERS";
        private string CACHE_KEY = "";
        private string BANNERS_URL = "";
        private ILogger<MotorCycleBannerService> _logger;
        private List<BannersDto> _banners;
        private Tenant _tenant;

        public MotorCycleBannerService(IOptions<DataProvidersOptions> options, ICacheHandler cache, 
                             Tenant tenant, ILogger<MotorCycleBannerService> logger)
        {
            // The tenant ID is appended to MotorCycleBannersAPI with no separator.
            BANNERS_URL = options.Value.MotorCycleBannersAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_" + tenant.ID;
            _cache = cache;
            _tenant = tenant;
            _logger = logger;
        }

        private int ComparisonHandler(BannersDto b1, BannersDto b2)
        {
            // List.Sort is not stable, so equal node_sortOrder values come out in no fixed order.
            return b1.node_sortOrder.CompareTo(b2.node_sortOrder);
        }
        private void FetchAndCache()
        {
            string response = HttpHandler.GetAsync(BANNERS_URL).Result;
            // An empty body or any parse failure gives an empty list that is not cached, so the
            // next call fetches again.
            if (response != "")
            {
                try
                {
                    _banners = JsonConvert.DeserializeObject<List<BannersDto>>(response);
                    // Sorting happens before caching, so cache hits are already ordered.
                    _banners.Sort(ComparisonHandler);
                    _cache.Set(CACHE_KEY, _banners);
                }
                catch
                {
                    _banners = new List<BannersDto>();
                }
            }
            else
            {
                _banners = new List<BannersDto>();
            }
        }

        public IList<BannersDto> GetBanners()
        {
            _banners = _cache.Get<List<BannersDto>>(CACHE_KEY);

            if (_banners == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }
            return _banners;
        }
    }
}
