/*
 * Loads the tenant's company record from an HTTP endpoint and caches it under COMPANY_ plus the
 * tenant ID. GetCompany serves the cache and calls FetchAndCache when the entry is missing or
 * reported stale. The other methods build on that record or on the Tenant: the location lists
 * merge the company's town with office locations, and the trade-in check reads the first external
 * service supplier. A bad response falls back to an empty or earlier record that is not written to
 * the cache.
 */
using lanbevan.umbraco.ModelsStandard;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Offices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrador.Core.Services.Company
{
    public class CompanyService : ICompanyService
    {
        private ICacheHandler _cache;
        private readonly string CONTEXT = "COMPANY";
        private string CACHE_KEY = "";
        private string COMPANY_URL = "";
        private ILogger<CompanyService> _logger;
        private aziendaDto _company;
        private Tenant _tenant;
        private IOfficeService _officeService;

        public CompanyService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, IOfficeService officeService, ILogger<CompanyService> logger)
        {
            COMPANY_URL = options.Value.CompanyAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_" + tenant.ID;
            _cache = cache;
            _tenant = tenant;
            _logger = logger;
            _officeService = officeService;
        }

        private void FetchAndCache()
        {
            string response = HttpHandler.GetAsync(COMPANY_URL).Result;
            if (response != "")
            {
                try
                {
                    _company = JsonConvert.DeserializeObject<aziendaDto>(response);
                    _cache.Set(CACHE_KEY, _company);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error reading company from " + COMPANY_URL);
                    // _company still holds whatever GetCompany read from the cache, so a stale
                    // cached record survives a bad response; with none, an empty record is used,
                    // and the fallback is not written to the cache.
                    _company = _company ?? new aziendaDto();
                }
            }
            else
            {
                _company = new aziendaDto();
            }
        }

        public aziendaDto GetCompany()
        {
            _company = _cache.Get<aziendaDto>(CACHE_KEY);

            if (_company == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }

            return _company;
        }

        public List<string> GetAllCities()
        {
            // Blank provinces and cities are dropped; Union removes exact duplicates and keeps
            // provinces first.
            var possibleProvinces = _tenant.Provinces.Where(s => !string.IsNullOrWhiteSpace(s));
            var possibleCities = _tenant.Cities.Where(s => !string.IsNullOrWhiteSpace(s));
            return possibleProvinces.Union(possibleCities).ToList();
        }

        public List<string> GetAllLocations()
        {
            // The company town is lowercased and placed first; Distinct compares exact strings
            // before ToTitleCase runs.
            var locations = new List<string>() { GetCompany().Comune.DenominazioneComune.ToLower() };
            locations.AddRange(_officeService.GetAllLocations());
            return locations.Distinct().ToTitleCase().ToList();
        }

        public string GetSeoAddress()
        {
            // Returns the tenant's URL province segment, not the company address.
            return _tenant.UrlProvinceSegment;
        }

        public bool IsCityValid(string city)
        {
            // Both sides go through MakeSEOCompatible, so inputs that normalise to the same form
            // compare equal.
            return GetSeoAddress().MakeSEOCompatible() == city.MakeSEOCompatible();
        }


        public bool HasTradeInEnabled(out string provider)
        {
            provider = null;
            List<FornitoreServiziEsterni> srvList = GetCompany().FornitoriServiziEsterni;
            if (srvList != null && srvList.Count > 0)
            {
                // Only the first supplier is checked, and any later entries are ignored.
                FornitoreServiziEsterni srv = srvList[0];
                // All four conditions must hold; for example, an enabled supplier with a blank
                // password returns false and leaves provider null.
                if (srv.IsValutazioneUsatoEnabled && !string.IsNullOrWhiteSpace(srv.ProviderValutazioneUsato)
                    && !string.IsNullOrWhiteSpace(srv.UsernameValutazioneUsato) && !string.IsNullOrWhiteSpace(srv.PasswordValutazioneUsato))
                {
                    provider = srv.ProviderValutazioneUsato;
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
    }
}
