/*
 * Serves a tenant's landing pages, fetched as JSON from a per-tenant endpoint and kept in a shared
 * cache under a tenant-specific key. GetLandings reads the cache and fetches again when the entry
 * is missing or the cache reports the context stale for this tenant. FetchAndCache downloads
 * through HttpHandler, replaces placeholders in the text, deserializes the list and caches it. On
 * a download or parse failure it keeps whatever was read from the cache, or else an empty list,
 * and caches nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanbevan.umbraco.ModelsStandard;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;

namespace Zalrador.Core.Services.Landings
{
    public class LandingService : BaseService, ILandingService
    {
        private readonly string CONTEXT = "LANDINGS";
        private string CACHE_KEY = "";
        private string LANDINGS_URL = "";
        private ICacheHandler _cache;
        private ILogger<LandingService> _logger;
        private List<landingDto> _landings;
        private Tenant _tenant;
        private ICompanyService _companyService;

        public LandingService(IOptions<DataProvidersOptions> options, ICacheHandler cache, ICompanyService companyService,
            Tenant tenant, ILogger<LandingService> logger) : base(companyService, tenant)
        {
            // The tenant id is appended directly to the configured base URL. For tenant 5 the
            // cache key is LANDINGS_5.
            LANDINGS_URL = options.Value.LandingsAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_" + tenant.ID;
            _cache = cache;
            _tenant = tenant;
            _logger = logger;
            _companyService = companyService;
        }

        private void FetchAndCache()
        {
            
            // Blocks on the async call through .Result. An empty string is HttpHandler's sign of a
            // failed fetch.
            var strLandings = HttpHandler.GetAsync(LANDINGS_URL).Result;

            if (strLandings != "")
            {
                try
                {
                    // Placeholders are substituted in the raw JSON text before it is parsed.
                    strLandings = ReplacePlaceHolders(strLandings);
                    _landings = JsonConvert.DeserializeObject<List<landingDto>>(strLandings);
                    // A JSON null deserializes to null, so an empty list is stored and cached in
                    // its place.
                    if (_landings==null)
                    {
                        _landings = new List<landingDto>();
                    }
                    _cache.Set(CACHE_KEY, _landings);
                }
                catch (Exception ex)
                {
                    //in caso di errore nella deserializzazione tieni le landing in cache, altrimenti costruisci una lista vuota
                    _logger.LogError(ex, "Error reading landings from " + LANDINGS_URL);
                    // _landings still holds what GetLandings just read from the cache, so a stale
                    // list stays in use while the cache is left unchanged.
                    _landings = _landings ?? new List<landingDto>();
                }
            }
            else
            {
                //in caso di errore nel prelievo tieni le landing in cache, altrimenti costruisci una lista vuota
                _landings = _landings ?? new List<landingDto>();
            }
        }

        public List<landingDto> GetLandings()
        {
            _landings = _cache.Get<List<landingDto>>(CACHE_KEY);
            // Staleness is checked per context and tenant, separately from the cache key.
            if (_landings == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }

            if (_landings == null)
            {
                return new List<landingDto>();
            }

            return _landings;
        }

        public landingDto GetLandingByUrlName(string urlName)
        {
            // Both sides are lowercased before comparing. A landing with a null urlName, or a null
            // argument, throws a NullReferenceException.
            var landing = GetLandings().FirstOrDefault(l => l.urlName.ToLower() == urlName.ToLower());
            if (landing != null)
            {
                // Null collections are replaced by empty lists so callers can enumerate them
                // without null checks.
                if (landing.slider == null)
                {
                    landing.slider = new List<bannerGenerico2Dto>();
                }
                if (landing.typeStock == null)
                {
                    landing.typeStock = new List<string>();
                }
                if (landing.sezioniNested == null)
                {
                    landing.sezioniNested = new List<sezioneGenericaDto>();
                }
                if (landing.modelliCollegati == null)
                {
                    landing.modelliCollegati = new List<string>();
                }
                return landing;
            }
            // Reached only when no landing matches, so the result is null.
            return landing;
        }
    }
}
