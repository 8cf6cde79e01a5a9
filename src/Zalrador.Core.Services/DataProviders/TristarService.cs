/*
 * Serves a tenant's motorcycle site data from remote JSON endpoints: company info, model range,
 * editorial pages, finance promotions and dealer locations. Each kind is cached under its own
 * prefix followed by the tenant id. Each public getter reads the cache and refetches when the
 * entry is missing or IsStaleCache reports it stale. The private fetch method deserializes the
 * response and stores it; on an empty response or a deserialization error it falls back to an
 * empty object rather than null. GetModels then narrows the range to priced, financeable versions,
 * and SetDistance uses the dealer locations to give each vehicle a distance and sort by it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Zalrador.Core.Data.Models;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.CacheService;
using Microsoft.Extensions.Caching.Memory;
using System.Linq;
using Zalrador.Core.Services.Vehicles;
using Zalrador.Core.Services.Ratings;
using dratatro.umbraco.ModelsStandard.Sedi;
using dratatro.umbraco.ModelsStandard.Promozioni;
using Zalrador.Core.Data.Providers;
using dratatro.umbraco.ModelsStandard.ExternalSite;
using dratatro.umbraco.ModelsStandard.Generic;
using dratatro.umbraco.ModelsStandard.Gamma;
using Zalrador.Core.Services.MultiTenancy;

namespace Zalrador.Core.Services.Tristar
{
    public class TristarService : ITristarService
    {
        private string COMPANY_URL = "";
        private string MODELS_URL = "";
        private string EDITORIAL_URL = "";
        private string PROMOS_URL = "";
        private string DEALERS_URL = "";

        private CacheService.ICacheHandler _cache;
        private ILogger<TristarService> _logger;
        private SiteExt _company = null;
        private GammaDto _models = null;
        private List<PaginaEditorialeDto> _pages = null;
        private List<PromozioneFinanziamentoDto> _promos = null;
        private List<DealersLocations> _dealers;
        /// <summary>
        /// Tenant id appended to the per-tenant URLs and to every cache key.
        /// </summary>
        private string _tenant = "";

        public TristarService(
            IOptions<DataProvidersOptions> options,
            ICacheHandler cache, 
            ILogger<TristarService> logger,
            Tenant tenant
        ) {
            _cache = cache;
            _logger = logger;
            _tenant = tenant.IdFord;
            // Setting URLs
            COMPANY_URL = options.Value.MotorCycleExternalSite + _tenant;
            EDITORIAL_URL = options.Value.MotorCycleExternalSitePages + _tenant;
            MODELS_URL = options.Value.MotorCycleModelsAPI;
            PROMOS_URL = options.Value.MotorCycleOffersAPI + _tenant;
            DEALERS_URL = options.Value.MotorCycleDealerLocationAPI;
        }

        #region COMPANY_SERVICES

        public SiteExt GetCompany()
        {
            _company = _cache.Get<SiteExt>("MCCOMPANY_" + _tenant);
            // The staleness check takes the prefix without the underscore and the tenant
            // separately from the key used for Get.
            if (_company == null ||  _cache.IsStaleCache("MCCOMPANY", _tenant))
            {
                CompanyFetchAndCache();
            }
            return _company;
        }

        private void CompanyFetchAndCache()
        {
            string response = HttpHandler.GetAsync(COMPANY_URL).Result;

            // HttpHandler.GetAsync returning an empty string is treated as no data.
            if (response != "")
            {
                try
                {
                    _company = JsonConvert.DeserializeObject<SiteExt>(response);
                    _cache.Set("MCCOMPANY_" + _tenant, _company);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "TristarService company fetch error.");
                    // On a parse error, any value read from the cache, even a stale one, is kept;
                    // only when there was none does an empty SiteExt take its place.
                    _company = _company ?? new SiteExt();
                }
            }
            else
            {
                _company = new SiteExt();
            }
        }

        #endregion

        #region MODELS_SERVICES

        public GammaDto GetModels()
        {
            _models = _cache.Get<GammaDto>("MCMODELS_" + _tenant);
            if (_models == null || _cache.IsStaleCache("MCMODELS", _tenant))
            {
                ModelsFetchAndCache();
            }
            List<Modello> modelsToBeKept = new List<Modello>();

            foreach (Modello modello in _models.Modelli)
            {
                List<Versione> versioni = new List<Versione>();
                if (modello.versioni != null)
                {
                    foreach (Versione versione in modello.versioni)
                    {
                        // A version survives only if it has at least one finance link and a
                        // non-blank mvPrice that is not exactly "0" after trimming; e.g. " 0 " is
                        // dropped but "0.00" is kept.
                        if (versione.collegamentoFinanziamento != null && versione.collegamentoFinanziamento.Count() > 0 && !string.IsNullOrWhiteSpace(versione.mvPrice) && !versione.mvPrice.Trim().Equals("0"))
                        {
                            versioni.Add(versione);
                        }
                    }
                }

                // Models left with no versions, including those whose versioni was null, are
                // dropped entirely.
                if (versioni.Count() > 0)
                {
                    modello.versioni = versioni;
                    modelsToBeKept.Add(modello);
                }
            }

            // Replaces Modelli on the same instance that was read from the cache or just fetched.
            _models.Modelli = modelsToBeKept;

            return _models;
        }

        private void ModelsFetchAndCache()
        {
            string response = HttpHandler.GetAsync(MODELS_URL).Result;

            if (response != "")
            {
                try
                {
                    _models = JsonConvert.DeserializeObject<GammaDto>(response);
                    _cache.Set("MCMODELS_" + _tenant, _models);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "TristarService models fetch error.");
                    // An empty Modelli list, not null, lets the filtering loop in GetModels run
                    // without a null check.
                    _models = new GammaDto { Modelli = new List<Modello>() };
                }
            }
            else
            {
                _models = new GammaDto { Modelli = new List<Modello>() };
            }
        }

        /// <summary>
        /// Goes through GetModels, so only models that survived filtering can be found; returns
        /// null when no node_id matches.
        /// </summary>
        public Modello GetVehicleModelDetail(int modelNodeId)
        {
            return GetModels().Modelli.Where(m => (m.node_id == modelNodeId)).FirstOrDefault();
        }

        #endregion

        #region PAGES_SERVICES

        public List<PaginaEditorialeDto> GetPages()
        {
            _pages = _cache.Get<List<PaginaEditorialeDto>>("MCPAGES_" + _tenant);
            if (_pages == null || _cache.IsStaleCache("MCPAGES", _tenant))
            {
                PagesFetchAndCache();
            }
            return _pages;
        }

        /// <summary>
        /// Uses the same cache path as GetPages, then returns the first page whose node_url equals
        /// urlName exactly (case-sensitive), or null.
        /// </summary>
        public PaginaEditorialeDto GetEditorialPage(string urlName)
        {
            _pages = _cache.Get<List<PaginaEditorialeDto>>("MCPAGES_" + _tenant);
            if (_pages == null || _cache.IsStaleCache("MCPAGES", _tenant))
            {
                PagesFetchAndCache();
            }
            return _pages.Where(p => p.node_url.Equals(urlName)).FirstOrDefault();
        }

        private void PagesFetchAndCache()
        {
            string response = HttpHandler.GetAsync(EDITORIAL_URL).Result;

            if (response != "")
            {
                try
                {
                    _pages = JsonConvert.DeserializeObject<List<PaginaEditorialeDto>>(response);
                    _cache.Set("MCPAGES_" + _tenant, _pages);
                }
                catch
                {
                    // Parse errors here are swallowed without logging and leave an uncached empty
                    // list.
                    _pages = new List<PaginaEditorialeDto>();
                }
            }
            else 
            { 
                _pages = new List<PaginaEditorialeDto>();
            }
        }

        #endregion
        #region PROMOS_SERVICES

        public List<PromozioneFinanziamentoDto> GetPromos()
        {
            _promos = _cache.Get<List<PromozioneFinanziamentoDto>>("MCPROMOS_" + _tenant);
            if (_promos == null || _cache.IsStaleCache("MCPROMOS", _tenant))
            {
                PromosFetchAndCache();
            }
            return _promos;
        }

        private void PromosFetchAndCache()
        {
            string response = HttpHandler.GetAsync(PROMOS_URL).Result;

            if (response != "")
            {
                try
                {
                    _promos = JsonConvert.DeserializeObject<List<PromozioneFinanziamentoDto>>(response);
                    _cache.Set("MCPROMOS_" + _tenant, _promos);
                }
                catch
                {
                    _promos = new List<PromozioneFinanziamentoDto>();
                }
            }
            else
            {
                _promos = new List<PromozioneFinanziamentoDto>();
            }
        }
        #endregion

        #region DEALERS_SERVICES


        public List<DealersLocations> GetDealers()
        {
            _dealers = _cache.Get<List<DealersLocations>>("MCDEALERS_" + _tenant);
            if (_dealers == null || _cache.IsStaleCache("MCDEALERS", _tenant))
            {
                DealersFetchAndCache();
            }
            return _dealers;
        }

        private void DealersFetchAndCache()
        {
            string response = HttpHandler.GetAsync(DEALERS_URL).Result;

            if (response != "")
            {
                try
                {
                    _dealers = JsonConvert.DeserializeObject<List<DealersLocations>>(response);
                    _cache.Set("MCDEALERS_" + _tenant, _dealers);
                }
                catch
                {
                    _dealers = new List<DealersLocations>();
                }
            }
            else
            {
                _dealers = new List<DealersLocations>();
            }
        }
        #endregion

        /// <summary>
        /// Each vehicle defaults to 10000. A real distance is computed only when both filter
        /// coordinates are present and the vehicle's ubicazione names an office of the dealer whose
        /// CodConc matches the vehicle's.
        /// </summary>
        public IList<MotorCycle> SetDistance(List<MotorCycle> stock, FiltersDTO filter, string orderby)
        {
            List<DealersLocations> dealers = GetDealers();
            if (filter.lat != null && filter.lng != null)
            {
                foreach (MotorCycle vehicle in stock)
                {
                    vehicle.DistanceFromATarget = 10000;
                    if (!string.IsNullOrWhiteSpace(vehicle.ubicazione))
                    {
                        // Dealers are matched by comparing CodConc as strings.
                        DealersLocations currentDealer = dealers.Where(f => f.Dealer.CodConc == vehicle.CodConc.ToString()).FirstOrDefault();
                        // ubicazione must be a GUID string, because Guid.Parse throws otherwise; a
                        // missing dealer yields a null office through the null-conditional.
                        Sede currentOffice = currentDealer?.Sedi.Where(f => f.node_key == Guid.Parse(vehicle.ubicazione)).FirstOrDefault();
                        if (currentOffice != null)
                        {
                            // Dots become commas so the it-IT culture, which uses a comma as its
                            // decimal separator, parses them; e.g. "45.4642" becomes "45,4642" and
                            // parses to 45.4642.
                            string lat = currentOffice.officeLatitude.Replace(".", ",");
                            string lon = currentOffice.officeLongitude.Replace(".", ",");
                            // Both coordinates must parse, or the vehicle keeps the 10000 default.
                            if (double.TryParse(lat, NumberStyles.Float, CultureInfo.GetCultureInfo("it-IT"), out double laValue) && double.TryParse(lon, NumberStyles.Float, CultureInfo.GetCultureInfo("it-IT"), out double loValue))
                            {
                                vehicle.DistanceFromATarget = ExtensionMethods.GeometryDistance((double)filter.lat, (double)filter.lng, laValue, loValue, 'K');
                            }
                            else
                            {
                                vehicle.DistanceFromATarget = 10000;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (MotorCycle vehicle in stock)
                {
                    vehicle.DistanceFromATarget = 10000;

                }
            }

            // Only "distanceup" and "distancedown" reorder, with ties broken by enumCert
            // descending through the comparer; any other value leaves the input order. Under
            // "distanceup", vehicles without a location (10000) sort last.
            switch (orderby)
            {
                case "distanceup":
                    stock = stock.OrderBy(v => v.DistanceFromATarget).ThenByDescending(v => v.enumCert, new TriumphApprovedComparer()).ToList();
                    break;
                case "distancedown":
                    stock = stock.OrderByDescending(v => v.DistanceFromATarget).ThenByDescending(v => v.enumCert, new TriumphApprovedComparer()).ToList();
                    break;
            }


            // Vehicles are updated in place either way; the same list comes back unsorted, or a
            // new sorted list is returned.
            return stock;
        }
    }
}
