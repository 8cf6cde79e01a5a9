/*
 * Loads a tenant's banner list as JSON over HTTP, keeps it in the shared cache under a per-tenant
 * key, and hands callers a filtered copy. GetBanners reads the cache and calls FetchAndCache only
 * when the entry is missing or reported stale. FetchAndCache keeps only national banners for
 * retailer tenants, sorts by sortOrder and fills placeholders before caching. The euro3/euro4
 * filter runs on every call and leaves the cached list unchanged.
 */
using lanbevan.umbraco.ModelsStandard;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrador.Core.Services.Banners
{
    public class BannerService : BaseService, IBannerService
    {
        private ICacheHandler _cache;
        /// <summary>
        /// Serves both as the cache key prefix and as the context passed to IsStaleCache.
        /// </summary>
        private readonly string CONTEXT = "BANNERS";
        private string CACHE_KEY = "";
        private string BANNERS_URL = "";
        private ILogger<BannerService> _logger;
        private List<bannerDto> _banners;
        private Tenant _tenant;
        private ICompanyService _companyService;

        public BannerService(IOptions<DataProvidersOptions> options, ICacheHandler cache, ICompanyService companyService, 
                             Tenant tenant, ILogger<BannerService> logger) : base(companyService, tenant)
        {
            // The tenant ID is appended with no separator, so the configured BannersAPI value has
            // to end exactly where the ID goes.
            BANNERS_URL = options.Value.BannersAPI + tenant.ID;
            // For a tenant with ID 12 the key is BANNERS_12, which keeps tenants apart in the
            // shared cache.
            CACHE_KEY = CONTEXT + "_" + tenant.ID;
            _cache = cache;
            _tenant = tenant;
            _logger = logger;
            _companyService = companyService;
        }

        private int ComparisonHandler(bannerDto b1, bannerDto b2)
        {
            // Orders ascending by sortOrder; List.Sort is not stable, so banners with equal
            // sortOrder may come out in any order.
            return b1.sortOrder.CompareTo(b2.sortOrder);
        }
        private void FetchAndCache()
        {
            string response = HttpHandler.GetAsync(BANNERS_URL).Result;
            // An empty body yields an empty list that is not cached, so the next GetBanners call
            // tries the endpoint again.
            if (response != "")
            {
                try
                {
                    _banners = JsonConvert.DeserializeObject<List<bannerDto>>(response);
                    if(_tenant.Retailer != null)
                    {
                        _banners = _banners.Where(b => b.nazionale).ToList();
                    }
                    _banners.Sort(ComparisonHandler);
                    foreach(var banner in _banners)
                    {
                        if (banner.linkUrl != null && banner.linkUrl.Contains("{city}"))
                        {
                            // Any {city} in the link is replaced by the tenant's SEO address after
                            // MakeSEOCompatible.
                            banner.linkUrl = banner.linkUrl.Replace("{city}", _companyService.GetSeoAddress().MakeSEOCompatible());
                        }
                        // Null texts become empty strings first, so ReplacePlaceHolders never
                        // receives null.
                        banner.titolo = ReplacePlaceHolders(banner.titolo ?? "");
                        banner.sottotitolo = ReplacePlaceHolders(banner.sottotitolo ?? "");
                        banner.testoCTA = ReplacePlaceHolders(banner.testoCTA ?? "");
                        banner.note = ReplacePlaceHolders(banner.note ?? "");
                    }
                    // Banners are cached after sorting and substitution, so later cache hits skip
                    // that work.
                    _cache.Set(CACHE_KEY, _banners);
                }
                catch
                {
                    // Any parse or processing failure leaves an uncached empty list, so the fetch
                    // is retried on the next call.
                    _banners = new List<bannerDto>();
                }
            }
            else
            {
                _banners = new List<bannerDto>();
            }
        }

        public IList<bannerDto> GetBanners()
        {
            _banners = _cache.Get<List<bannerDto>>(CACHE_KEY);

            // A miss or a stale report triggers a refetch; otherwise the cached list is used as it
            // is.
            if (_banners == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }
            // Tenants whose IdFord is listed here do not see banners named euro4.
            List<string> idFordsWithoutEuro4Banners = new List<string>()
            {
                "17900",
                "23200",
                "24900",
                "72700",
                "20100",
                "24400",
                "36400",
                "36700",
                "38200",
                "43900",
                "25700",
                "27000",
                "37700",
                "43700",
                "48500",
                "68900",
                "76600",
                "11400",
                "26900",
                "50100",
                "75100",
                "15900",
                "32100",
                "33400",
                "34000",
                "39900",
                "58200",
                "15100",
                "19200",
                "19500",
                "19800",
                "61000",
                "79400",
                "50800",
                "68200",
                "10600",
                "13000",
                "20200",
                "22000",
                "46400",
                "49700",
                "57100",
                "70400",
                "70900",
                "28900",
                "39800",
                "42500",
                "53500"
            };
            List<string> idFordsWithoutEuro3Banners = new List<string>()
            {
                ""
            };

            List<bannerDto> banners = new List<bannerDto>();
            // Example: IdFord 17900 is in the euro4 list, so euroTypeToExclude is euro4 and a
            // banner named Euro3 is kept; an IdFord in neither list leaves it empty and the else
            // branch drops both euro3 and euro4 banners.
            string euroTypeToExclude = idFordsWithoutEuro4Banners.Contains(_tenant.IdFord) ? "euro4" : idFordsWithoutEuro3Banners.Contains(_tenant.IdFord) ? "euro3" : "";
            if (!string.IsNullOrEmpty(euroTypeToExclude))
            {
                foreach (var banner in _banners)
                {
                    // Names compare case-insensitively through ToLower, so EURO4 and Euro4 are
                    // both excluded.
                    if (banner.name.ToLower() != euroTypeToExclude)
                    {
                        banners.Add(banner);
                    }
                }
            }
            else
            {
                foreach (var banner in _banners)
                {
                    if (banner.name.ToLower() != "euro3" && banner.name.ToLower() != "euro4")
                    {
                        banners.Add(banner);
                    }
                }
            }
            // The result is a new list; the cached list keeps all fetched banners for the next
            // call's filtering.
            _banners = banners;
            return _banners;
        }
    }
}
