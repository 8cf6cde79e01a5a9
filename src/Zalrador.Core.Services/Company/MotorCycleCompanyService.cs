/*
 * Fetches the tenant's motorcycle company record from an HTTP endpoint and caches it under
 * MCCOMPANY_ plus the tenant ID, refetching when the entry is missing or reported stale. The
 * location helpers combine that record's city with office cities and the tenant's configured
 * provinces and cities, and GetEmailForm reads a field of the same record, so each of them may
 * trigger a fetch.
 */
using dratatro.umbraco.ModelsStandard.Azienda;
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
    public class MotorCycleCompanyService : IMotorCycleCompanyService
    {
        private ICacheHandler _cache;
        private readonly string CONTEXT = "MCCOMPANY";
        private string CACHE_KEY = "";
        private string COMPANY_URL = "";
        private ILogger<MotorCycleCompanyService> _logger;
        private CompanyDto _company;
        private Tenant _tenant;
        private IMotorCycleOfficeService _officeService;

        public MotorCycleCompanyService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, IMotorCycleOfficeService officeService, ILogger<MotorCycleCompanyService> logger)
        {
            COMPANY_URL = options.Value.MotorCycleCompanyAPI + tenant.ID;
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
                    _company = JsonConvert.DeserializeObject<CompanyDto>(response);
                    _cache.Set(CACHE_KEY, _company);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "MotorCycleCompanyService fetch error.");
                    // A failed parse keeps the record GetCompany read from the cache, if any, and
                    // otherwise uses an empty CompanyDto; neither is written back.
                    _company = _company ?? new CompanyDto();
                }
            }
            else
            {
                _company = new CompanyDto();
            }
        }

        public CompanyDto GetCompany()
        {
            _company = _cache.Get<CompanyDto>(CACHE_KEY);

            if (_company == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }

            return _company;
        }

        public List<string> GetAllCities(bool fetchOnlyFromSettings = false)
        {
            // By default this returns the full location list; passing true restricts it to the
            // tenant's provinces and cities.
            if (!fetchOnlyFromSettings)
            {
                return GetAllLocations();
            }
            // Provinces come first, then cities not already present, and the names are title-cased
            // last.
            return _tenant.Provinces.Union(_tenant.Cities).Distinct().ToTitleCase().ToList();
        }

        public List<string> GetAllLocations()
        {
            // The order is company city (lowercased), office cities, then tenant provinces and
            // cities; Distinct compares exact strings before ToTitleCase.
            var locations = new List<string>() { GetCompany().companyCity.ToLower() };
            locations.AddRange(_officeService.GetAllCities());
            locations.AddRange(_tenant.Provinces.Union(_tenant.Cities).ToList());
            return locations.Distinct().ToTitleCase().ToList();
        }

        public string GetEmailForm()
        {
            // Returns companyBdcEmail from the cached or freshly fetched record.
            return GetCompany().companyBdcEmail;
        }

        public string GetSeoAddress()
        {
            return _tenant.UrlProvinceSegment;
        }

        public bool IsCityValid(string city)
        {
            // Both sides are normalised with MakeSEOCompatible before being compared with the
            // tenant's URL province segment.
            return GetSeoAddress().MakeSEOCompatible() == city.MakeSEOCompatible();
        }
    }
}
