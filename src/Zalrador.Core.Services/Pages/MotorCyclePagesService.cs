/*
 * Supplies the tenant-specific ChiSiamoDto page content, reading it from the cache and fetching it
 * over HTTP when the entry is missing or the cache reports the context stale. The endpoint URL and
 * the cache key are both built from the tenant ID in the constructor. GetChiSiamo and
 * FetchAndCache pass data through the shared _page field. FetchAndCache writes the deserialized or
 * fallback object there, and GetChiSiamo returns it after the call.
 */
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using System;
using dratatro.umbraco.ModelsStandard.Chi_siamo;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Zalrador.Core.Services.Pages
{
    public class MotorCyclePagesService : IMotorCyclePagesService
    {
        private ICacheHandler _cache;
        private ILogger<MotorCyclePagesService> _logger;

        private readonly string CONTEXT_CHISIAMO = "MCCHISIAMO";
        private string CACHE_KEY_CHISIAMO = "";

        private string CHISIAMO_URL = "";

        dynamic _page;
        private Tenant _tenant;

        public MotorCyclePagesService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, ILogger<MotorCyclePagesService> logger)
        {
            CHISIAMO_URL = options.Value.MotorCycleChiSiamoAPI + tenant.ID;

            CACHE_KEY_CHISIAMO = CONTEXT_CHISIAMO + "_" + tenant.ID;

            _cache = cache;
            _tenant = tenant;
            _logger = logger;
        }

        /// <summary>
        /// Blocks on the HTTP GET, deserializes into the runtime type of source, and stores the
        /// result in both _page and the cache under cache_key. On an empty response or a
        /// deserialization failure nothing is cached. _page keeps what it already held, or becomes
        /// a new instance of types if it was null.
        /// </summary>
        private T FetchAndCache<T>(T source, string url, string cache_key, Type types)
        {
            string json = HttpHandler.GetAsync(url).Result;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {

                    _page = JsonConvert.DeserializeObject(json, source.GetType());
                    
                    _cache.Set<T>(cache_key, _page);

                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "MotorCyclePagesService fetch error.");
                    _page = _page ?? Activator.CreateInstance(types);
                }
            }
            else
                return _page = _page ?? Activator.CreateInstance(types);

            return _page;
        }

        #region ChiSiamo

        public ChiSiamoDto GetChiSiamo()
        {
            // The cached value goes into _page first, so if a stale entry exists and the refetch
            // fails, that stale copy is what gets returned.
            _page = _cache.Get<ChiSiamoDto>(CACHE_KEY_CHISIAMO);
            if ((_page == null) || _cache.IsStaleCache(CONTEXT_CHISIAMO, _tenant.ID))
            {
                ChiSiamoDto fromSource = new ChiSiamoDto();
                // The result reaches the caller through the _page field set by FetchAndCache, not
                // through its return value.
                FetchAndCache<ChiSiamoDto>(fromSource, CHISIAMO_URL, CACHE_KEY_CHISIAMO, fromSource.GetType());
            }
            return (ChiSiamoDto)_page;
        }

        #endregion
    }
}
