/*
 * Serves one tenant's list of motorcycle offices from a per-tenant cache entry, and refills that
 * entry over HTTP when it is missing or flagged stale. GetOffices is the single path the other
 * queries take. It loads the shared _offices field from the cache and calls FetchAndCache only
 * when needed, which overwrites that field. Lookups by id, the city and province lists, the
 * headquarters search and city validation then work over the sedi list of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dratatro.umbraco.ModelsStandard.Sedi;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;

namespace Zalrador.Core.Services.Offices
{
    public class MotorCycleOfficeService : IMotorCycleOfficeService
    {
        private ICacheHandler _cache;
        private ILogger<MotorCycleOfficeService> _logger;
        
        /// <summary>
        /// Shared between GetOffices and FetchAndCache. GetOffices fills it from the cache first,
        /// so when a refresh fails, this stale cached copy is what gets kept.
        /// </summary>
        private SediDto _offices;

        private Tenant _tenant;

        private readonly string CONTEXT = "MCOFFICES";
        
        private string CACHE_KEY = "";
        private string OFFICES_URL = "";

        /// <summary>
        /// Both the URL and the key end in the tenant ID, so with ID 7 the key is MCOFFICES_7, and
        /// each tenant gets its own endpoint and cached list.
        /// </summary>
        public MotorCycleOfficeService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, ILogger<MotorCycleOfficeService> logger)
        {
            OFFICES_URL = options.Value.MotorCycleOfficeAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_" + tenant.ID;

            _cache = cache;
            _tenant = tenant;
            _logger = logger;
        }

        void FetchAndCache() {
            // Blocks on the async request, and an empty string is treated as no data.
            var json = HttpHandler.GetAsync(OFFICES_URL).Result;
            
            if (json != "")
            {
                try
                {
                    _offices = JsonConvert.DeserializeObject<SediDto>(json);
                    _cache.Set(CACHE_KEY, _offices);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "MotorCycleOfficeService fetch error.");
                    // Keeps whatever GetOffices read from the cache, even if stale, and falls back
                    // to an empty list only when nothing was cached, so a failed fetch does not
                    // leave callers with null.
                    _offices = _offices ?? new SediDto {
                        sedi = new List<Sede>()
                    };
                }
            }
            else
            {
                _offices = _offices ?? new SediDto {
                    sedi = new List<Sede>()
                };
            }
        }

        public SediDto GetOffices()
        {
            _offices = _cache.Get<SediDto>(CACHE_KEY);
            
            // Staleness is checked per context and tenant. A stale entry that is present is still
            // what callers receive if the refetch fails.
            if (_offices == null || _cache.IsStaleCache(CONTEXT, _tenant.ID)) {
                FetchAndCache();
            }

            return _offices;
        }

        public Sede GetOfficeDetail(int id)
        {
            // Returns null when no office has the given node_id.
            return GetOffices().sedi.FirstOrDefault(s => s.node_id == id);
        }

        public List<string> GetAllCities() {
            List<string> _cities = new List<string>();
            var office = GetOffices();

            foreach (Sede sede in office.sedi) {
                _cities.Add(sede.officeCity.ToLower());
            }

            // Lowercasing before Distinct merges case variants, so Roma and ROMA yield the single
            // entry roma.
            return _cities.Distinct().ToList();
        }

        public List<string> GetAllTarga() {
            List<string> _targa = new List<string>();
            var office = GetOffices();

            foreach (Sede sede in office.sedi) {
                _targa.Add(sede.officeProvince.ToLower());
            }

            return _targa.Distinct().ToList();
        }


        public Sede GetSedePrincipale() 
        {
            SediDto offices = GetOffices();
            // Returns the first office flagged as headquarters, or null if none is flagged.
            return offices.sedi.Where(w=>w.officeIsHeadquarters).FirstOrDefault();
        }

        public bool IsCityValid(string city)
        {
            SediDto offices = GetOffices();
            // Both sides go through MakeSEOCompatible, so the comparison is on the normalized form
            // rather than the raw text.
            return offices.sedi.Any(sede => sede.officeCity.MakeSEOCompatible() == city.MakeSEOCompatible());
        }
    }
}
