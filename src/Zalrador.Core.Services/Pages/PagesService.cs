/*
 * Provides three page objects per tenant (chi siamo, home and Ford service), each read from its
 * own cache entry and refetched over HTTP when that entry is missing or flagged stale. Each getter
 * stores the cache result in the shared dynamic _page field and calls the generic FetchAndCache
 * when a refresh is needed. It then returns _page, relying on FetchAndCache having reassigned that
 * field rather than on the method's return value. Before deserializing, FetchAndCache passes the
 * JSON through the base class ReplacePlaceHolders. Because _page is shared, each getter's result
 * depends on it being set within that same call.
 */
using System;
using lanbevan.umbraco.ModelsStandard;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using Newtonsoft.Json.Linq;

namespace Zalrador.Core.Services.Pages
{
    public class PagesService : BaseService, IPagesService
    {
        private ICacheHandler _cache;
        private ILogger<PagesService> _logger;
        
        /// <summary>
        /// Dynamic so that one field can hold any of the three page types. The getters convert it
        /// to their declared return type at runtime.
        /// </summary>
        private dynamic _page;

        private Tenant _tenant;

        private ICompanyService _companyService;
        
        #region Context
        private readonly string CONTEXT_CHISIAMO = "CHISIAMO";
        private readonly string CONTEXT_HOME = "HOME";
        private readonly string CONTEXT_FORDSERVICE = "FORDSERVICE";
        #endregion

        #region Cache Key
        private string CACHE_KEY_CHISIAMO = "";
        #endregion

        #region URLS
        private string CHISIAMO_URL = "";
        #endregion
        
        #region Cache Key
        private string CACHE_KEY_HOME = "";
        #endregion

        #region URLS
        private string HOME_URL = "";
        #endregion
        
        #region Cache Key
        private string CACHE_KEY_FORDSERVICE = "";
        #endregion

        #region URLS
        private string FORDSERVICE_URL = "";
        #endregion

        public PagesService(IOptions<DataProvidersOptions> options, ICacheHandler cache, ICompanyService companyService, Tenant tenant, ILogger<PagesService> logger) : base(companyService, tenant)
        {
            CHISIAMO_URL = options.Value.ChiSiamoAPI + tenant.ID;
            CACHE_KEY_CHISIAMO = CONTEXT_CHISIAMO + "_" + tenant.ID;

            HOME_URL = options.Value.HomeAPI + tenant.ID;
            CACHE_KEY_HOME = CONTEXT_HOME + "_" + tenant.ID;

            FORDSERVICE_URL = options.Value.FordServiceAPI;
            // The Ford service URL has no tenant suffix, yet its cache key still ends in the
            // tenant ID (for example FORDSERVICE_0_7), so each tenant caches its own copy.
            CACHE_KEY_FORDSERVICE = CONTEXT_FORDSERVICE + "_0_" +tenant.ID;

            _cache = cache;
            _tenant = tenant;
            _logger = logger;
            _companyService = companyService;
        }

        /// <summary>
        /// this method handle a call to api to grab json,
        /// prepare the object and store it in the cache,
        /// or turn an empty (not null) object if api is not available
        /// </summary>
        private T FetchAndCache<T>(T source, string url, string cacheKey, Type pageType)
        {
            var json = HttpHandler.GetAsync(url).Result;

            if (json != "")
            {
                try
                {
                    json = ReplacePlaceHolders(json);

                    // Deserializes to the runtime type of source, which the getters create only to
                    // supply that type.
                    _page = JsonConvert.DeserializeObject(json, source.GetType());
                    
                    // The cache is written only after placeholder replacement and deserialization
                    // have both succeeded.
                    _cache.Set<T>(cacheKey, (T)_page);

                    return _page;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error reading page from " + url);
                    // On failure, the page read from the cache is kept, even if stale. An empty
                    // instance of pageType is created only when nothing was cached.
                    return _page = _page ?? Activator.CreateInstance(pageType);
                }                
            }
            else
            {
                // Unlike the error path, an empty response discards any cached copy held in _page.
                // It returns a fresh empty instance, which is not written to the cache.
                return _page = Activator.CreateInstance(pageType);
            }            
        }

        public chisiamoDto GetChiSiamo()
        {
            _page = _cache.Get<chisiamoDto>(CACHE_KEY_CHISIAMO);

            if (_page == null || _cache.IsStaleCache(CONTEXT_CHISIAMO, _tenant.ID)) {
                var newPage = new chisiamoDto();
                // The return value is ignored. The getter returns _page, which FetchAndCache has
                // set.
                FetchAndCache(newPage, CHISIAMO_URL, CACHE_KEY_CHISIAMO,newPage.GetType());
            }

            return _page;
        }
        public HomeDto GetHome()
        {
            _page = _cache.Get<HomeDto>(CACHE_KEY_HOME);

            if (_page == null || _cache.IsStaleCache(CONTEXT_HOME, _tenant.ID)) {
                var newPage = new HomeDto();
                // The home page follows the same steps, with its own URL and cache key.
                FetchAndCache(newPage, HOME_URL, CACHE_KEY_HOME, newPage.GetType());
            }

            return _page;
        }
        
        public fordserviceDto GetFordService()
        {
            _page = _cache.Get<fordserviceDto>(CACHE_KEY_FORDSERVICE);

            // Staleness is tracked per context and tenant, the same check used for the other two
            // pages.
            if (_page == null || _cache.IsStaleCache(CONTEXT_FORDSERVICE, _tenant.ID)) {
                var newPage = new fordserviceDto();
                FetchAndCache(newPage, FORDSERVICE_URL, CACHE_KEY_FORDSERVICE, newPage.GetType());
            }

            return _page;
        }
    }
}
