/*
 * Serves one tenant's vehicle stock data, read from the cache or fetched over HTTP as JSON.
 * GetStockData is the entry point: it tries the cache and calls FetchAndCache when the entry is
 * missing or marked stale. Both methods share the _stockData field as their working result.
 */
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using lanbevan.umbraco.ModelsStandard;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;

namespace Zalrador.Core.Services.Vehicles
{
    public class VehiclesStockDataService : IVehiclesStockDataService
    {
        private ICacheHandler _cache;
        private ILogger<VehiclesStockDataService> _logger;
        private GestioneStock _stockData;
        private Tenant _tenant;
        private readonly string CONTEXT = "VEHICLESTOCKDATA";
        private string CACHE_KEY = "";
        private string VEHICLESTOCKDATA_URL = "";

        public VehiclesStockDataService(IOptions<DataProvidersOptions> options
                              , ICacheHandler cache
                              , Tenant tenant
                              , ILogger<VehiclesStockDataService> logger)
        {
            // The tenant ID is appended directly to the configured API address, and it also scopes
            // the cache key.
            VEHICLESTOCKDATA_URL = options.Value.VehiclesStockDataAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_" + tenant.ID;
            _cache = cache;
            _tenant = tenant;
            _logger = logger;
        }

        private void FetchAndCache()
        {
            // Blocks the calling thread until the HTTP response arrives.
            string data = HttpHandler.GetAsync(VEHICLESTOCKDATA_URL).Result;
            if (data != "")
            {
                try
                {
                    // Only successfully deserialized data is cached. The empty defaults below are
                    // returned uncached, so the next call fetches again.
                    _stockData = JsonConvert.DeserializeObject<GestioneStock>(data);
                    _cache.Set<GestioneStock>(CACHE_KEY, _stockData);
                }
                catch
                {
                    //ERROR. Just return a default object
                    _stockData = new GestioneStock();
                }
            }
            else
            {
                // No Data? Just return a default object
                _stockData = new GestioneStock();
            }
        }

        public GestioneStock GetStockData()
        {
            _stockData = _cache.Get<GestioneStock>(CACHE_KEY);
            // Staleness is checked per context and tenant, separately from the cache key itself.
            if(_stockData == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }
            return _stockData;
        }
    }
}
