/*
 * Serves a tenant's motorcycle landing pages with the same cache-then-fetch flow as the general
 * landing service, but with its own context, key and endpoint. No placeholders are replaced. Any
 * download or parse failure sets the list to an empty one, dropping whatever was read from the
 * cache, and the empty list is not cached. GetLandingByUrlName matches on node_url regardless of
 * case and fills null sections and gallery lists.
 */
using System.Collections.Generic;
using System.Linq;
using dratatro.umbraco.ModelsStandard.Landing;
using dratatro.umbraco.ModelsStandard.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;

namespace Zalrador.Core.Services.Landings
{
    public class MotorCycleLandingService : IMotorCycleLandingService
    {
        private readonly string CONTEXT = "MCLANDINGS";
        private string CACHE_KEY = "";
        private string LANDINGS_URL = "";
        private ICacheHandler _cache;
        private ILogger<MotorCycleLandingService> _logger;
        private List<LandingDto> _landings;
        private Tenant _tenant;

        public MotorCycleLandingService(IOptions<DataProvidersOptions> options, ICacheHandler cache,
            Tenant tenant, ILogger<MotorCycleLandingService> logger)
        {
            // The key is MCLANDINGS_ plus the tenant id, so it never collides with the LANDINGS_
            // keys in a shared cache.
            LANDINGS_URL = options.Value.MotorCycleLandingsAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_" + tenant.ID;
            _cache = cache;
            _tenant = tenant;
            _logger = logger;
        }

        private void FetchAndCache()
        {
            // Blocks on the async call through .Result. An empty string means the fetch failed.
            var strLandings = HttpHandler.GetAsync(LANDINGS_URL).Result;

            // Both failure branches leave an empty list without caching it, so any earlier cache
            // entry stays where it is.
            if (strLandings != "")
            {
                try
                {
                    // A JSON null deserializes to null and is replaced by a cached empty list.
                    _landings = JsonConvert.DeserializeObject<List<LandingDto>>(strLandings);
                    if (_landings==null)
                    {
                        _landings = new List<LandingDto>();
                    }
                    _cache.Set(CACHE_KEY, _landings);
                }
                catch
                {
                    //in caso di errore nella deserializzazione costruisci una lista vuota
                    _landings = new List<LandingDto>();
                }
            }
            else
            {
                //in caso di errore nel prelievo costruisci una lista vuota
                _landings = new List<LandingDto>();
            }
        }

        public List<LandingDto> GetLandings()
        {
            _landings = _cache.Get<List<LandingDto>>(CACHE_KEY);
            // A present entry is still refetched whenever the cache flags this context stale for
            // the tenant.
            if (_landings == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }

            if (_landings == null)
            {
                return new List<LandingDto>();
            }

            return _landings;
        }

        public LandingDto GetLandingByUrlName(string urlName)
        {
            // A landing with a null node_url, or a null argument, throws a NullReferenceException
            // in this comparison.
            var landing = GetLandings().FirstOrDefault(l => l.node_url.ToLower() == urlName.ToLower());
            if (landing != null)
            {
                // Missing collections become empty lists so callers can iterate them directly.
                if (landing.lpSections == null)
                {
                    landing.lpSections = new List<SezioniDto>();
                }
                if (landing.lpGallery == null)
                {
                    landing.lpGallery = new List<string>();
                }                
            }
            // Null when no landing matches.
            return landing;
        }
    }
}
