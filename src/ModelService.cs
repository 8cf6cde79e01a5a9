using lanbevan.umbraco.ModelsStandard;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Offers;
using Zalrador.Core.Services.Offices;
using Zalrador.Core.Services.Vehicles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalrador.Core.Services.Models
{
    /// <summary>
    /// Keeps the model list for one tenant in the shared cache and fetches it again from the models
    /// API when the entry is missing or marked stale.
    /// </summary>
    public class ModelService : BaseService, IModelService
    {
        private ICacheHandler _cache;
        private ILogger<ModelService> _logger;
        private IList<gammaDto> _models;
        private Tenant _tenant;
        private IOfferService _offerService;
        private IVehicleService _vehicleService;
        private IOfficeService _officeService;
        private ICompanyService _companyService;

        private readonly string CONTEXT = "MODELS";
        private string CACHE_KEY = "";
        private string MODELS_URL = "";

        public ModelService(IOptions<DataProvidersOptions> options, ICacheHandler cache, ICompanyService companyService, IOfferService offerService, IVehicleService vehicleService, IOfficeService officeService, Tenant tenant, ILogger<ModelService> logger)
            : base(companyService, tenant)
        {
            this.MODELS_URL = options.Value.ModelsAPI;
            // The key ends with the tenant ID, so each tenant caches its own list. Tenant 7 gives
            // "MODELS_0_7".
            this.CACHE_KEY = this.CONTEXT + "_0_" + tenant.ID;
            this._cache = cache;
            this._tenant = tenant;
            this._logger = logger;
            this._offerService = offerService;
            this._vehicleService = vehicleService;
            this._officeService = officeService;
            this._companyService = companyService;
        }

        private void FetchAndCache()
        {
            // The HTTP call blocks the calling thread until the response arrives.
            var response = HttpHandler.GetAsync(this.MODELS_URL).Result;
            // An empty body is never cached, so the next call tries the API again.
            if (response != "")
            {
                try
                {
                    // Placeholders are replaced before deserializing, so the cached list already
                    // holds the replaced text.
                    response = ReplacePlaceHolders(response);
                    this._models = JsonConvert.DeserializeObject<IList<gammaDto>>(response);
                    // The cache is written only after deserialization succeeds.
                    this._cache.Set<IList<gammaDto>>(CACHE_KEY, this._models);
                }
                catch (Exception ex)
                {
                    this._logger.LogError(ex, "Error reading models from " + this.MODELS_URL);
                    // When GetModels found a stale entry, that stale list is still in _models and
                    // is served again without being re-cached. With no cache entry, an empty list
                    // is returned.
                    this._models = this._models ?? new List<gammaDto>();
                }
            }
            else
            {
                // An empty body drops any stale list and returns an empty one, even if the cache
                // held data.
                this._models = new List<gammaDto>();
            }
        }

        /// <summary>
        /// Get all models from cache (or tries to fetch from source)
        /// </summary>
        /// <returns></returns>
        public IList<gammaDto> GetModels()
        {
            this._models = this._cache.Get<IList<gammaDto>>(CACHE_KEY);
            // Staleness is checked by context and tenant, not by the cache key itself.
            if (this._models == null || this._cache.IsStaleCache(CONTEXT, this._tenant.ID))
            {
                this.FetchAndCache();
            }
            return this._models;
        }

        /// <summary>
        /// Get only available vehicles models (taken from CMS field, urlTipologiaModello = auto)
        /// </summary>
        /// <returns></returns>
        public IList<gammaDto> GetVehiclesModels()
        {
            var vms = this.GetModels().Where(dto => dto.urlTipologiaModello == "auto").ToList();
            if (!this._officeService.IsFordStore())
            {
                vms = vms.Where(dto => dto.grpMod != "Focus RS").ToList();

                // force mustang query to execute, otherwise will be gone after mach-e query
                // is executed (both are filtered by dto.grpMod.Contains("Mustang"))
                var mustangs = vms.Where(dto => dto.grpMod.Trim().ToLower() == "mustang mach-e").ToList();

                // This drops every group whose name contains "Mustang" (case-sensitive), Mach-E
                // included. The next line adds Mach-E back, so those entries end up last. grpMod
                // must not be null here.
                vms = vms.Where(dto => !dto.grpMod.Contains("Mustang")).ToList();
                vms.AddRange(mustangs);

            }
            return vms;
        }

        /// <summary>
        /// Get a specific available vehicle model
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public gammaDto GetVehicleModelDetail(int id)
        {
            // Returns null both when the id is unknown and when the model was filtered out, for
            // example Focus RS outside a Ford Store.
            return this.GetVehiclesModels().Where(dto => dto.id == id).FirstOrDefault();
        }

        /// <summary>
        /// Get a specific available model by ID of its Version
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public gammaDto GetVehicleVersionModelDetail(int id)
        {
            // Returns the first model owning a version with this id. Every model's Versioni must
            // be non-null.
            return this.GetVehiclesModels().Where(dto =>
                dto.Versioni.Where(f => f.id == id).FirstOrDefault() != null
            ).FirstOrDefault();
        }

        /// <summary>
        /// Get only commercial vehicles models (taken from CMS field, urlTipologiaModello = veicoli-commerciali)
        /// </summary>
        /// <returns></returns>
        public IList<gammaDto> GetCommercialVehiclesModels()
        {
            return this.GetModels().Where(dto => dto.urlTipologiaModello == "veicoli-commerciali").ToList();
        }

        /// <summary>
        /// Get a specific available commercial vehicle model
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public gammaDto GetCommercialVehicleModelDetail(int id)
        {
            return this.GetCommercialVehiclesModels().Where(dto => dto.id == id).FirstOrDefault();
        }

        /// <summary>
        /// Given a commercial or available model, please returns all linked promos
        /// </summary>
        /// <param name="modelDetail"></param>
        /// <returns></returns>
        public IList<OfferDto> GetLinkedPromos(gammaDto modelDetail)
        {
            var offers = new List<OfferDto>();
            var cat = default(categoriaDto);
            var allPromos = this._offerService.GetOffers().promozioni.ToList();
            var categories = this._offerService.GetOffersCategories();
            // Only the first promo that lists this model's key is used, so the result holds zero
            // or one offer.
            var offer = allPromos.Where(o => o.modello != null && o.modello.Any(m => m.key == modelDetail.key)).FirstOrDefault();
            if (offer != null)
            {
                // Categories may be null. An offer with no matching category gets a "promo-dealer"
                // category named after the tenant.
                cat = categories?.Where(c => c.key == offer.idCategoria).FirstOrDefault();
                offers.Add(new OfferDto()
                {
                    Offer = offer,
                    Category = cat ?? new categoriaDto() { urlName = "promo-dealer", name = this._tenant.Name }
                });
            }
            return offers;
        }

        /// <summary>
        /// Given a promo, return linked model (if any)
        /// </summary>
        /// <param name="promo"></param>
        /// <returns></returns>
        public gammaDto GetLinkedModel(promoDto promo)
        {
            // Only the first linked model key is looked up. The result is null if the promo has no
            // models or the key is unknown.
            if (promo.modello != null && promo.modello.Count > 0)
            {
                return this.GetModels().Where(gdto => gdto.key == promo.modello.First().key).FirstOrDefault();
            }
            return null;
        }

        public IDictionary<string, string> GetVehiclesModelsAllCategories()
        {
            return GetModelsAllCategories(GetVehiclesModels());
        }

        public IDictionary<string, string> GetCommercialVehiclesModelsAllCategories()
        {
            return GetModelsAllCategories(GetCommercialVehiclesModels());
        }

        /// <summary>
        /// Builds a key-to-label map from every category named in categoriaModello.
        /// "SUV-12;Van&amp;Bus-3" gives SUV→"SUV" and Van_Bus→"Van&amp;Bus".
        /// </summary>
        private IDictionary<string, string> GetModelsAllCategories(IList<gammaDto> gammaDtos)
        {
            // This removes every hyphen followed by digits, wherever it appears in the name.
            var pattern = @"-\d+";
            var regex = new Regex(pattern, RegexOptions.Compiled);
            var dic = new Dictionary<string, string>();
            var cat = "";
            var catKey = "";
            // Grouping splits each distinct categoriaModello string only once. A null
            // categoriaModello throws on Split.
            gammaDtos.ToLookup(dto => dto.categoriaModello).Select(gp => gp.Key.Split(';')).ToList().ForEach(elems =>
            {
                foreach (string s in elems)
                {
                    cat = regex.Replace(s, "");
                    catKey = cat.StripWhiteSpaces().Replace("&", "_");
                    // When two labels reduce to the same key, the first one seen wins.
                    if (!dic.ContainsKey(catKey))
                    {
                        dic.Add(catKey, cat);
                    }
                }
            });
            return dic;
        }

        /// <summary>
        /// Get all categories of all available models
        /// </summary>
        /// <returns></returns>
        public IList<IGrouping<string, gammaDto>> GetVehiclesModelsCategories()
        {
            // Groups are keyed by urlCategoriaModello, in order of first appearance.
            return this.GetVehiclesModels().ToLookup(dto => dto.urlCategoriaModello).ToList();
        }

        /// <summary>
        /// Get all categories of all commercial vehicles models
        /// </summary>
        /// <returns></returns>
        public IList<IGrouping<string, gammaDto>> GetCommercialVehiclesModelsCategories()
        {
            return this.GetCommercialVehiclesModels().ToLookup(dto => dto.urlCategoriaModello).ToList();
        }


        public int GetUsedVehiclesCountByGRPMOD(string grpmod)
        {
            var vehicles = _vehicleService.GetStockFilteredDTO(new FiltersDTO { model = grpmod, usedvehicles = true });
            return vehicles.Count();
        }

        /// <summary>
        /// Given a string, returns true if is associated to a valid model
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns></returns>
        public bool IsModelNameValid(string modelName)
        {
            // Both sides are compared after MakeSEOCompatible, so differences that function
            // removes do not matter.
            return GetModels().Any(model => model.name.MakeSEOCompatible() == modelName.MakeSEOCompatible());
        }

        /// <summary>
        /// Given a string (new version check), returns true if is associated to a valid model
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns></returns>
        public bool IsModelNameValidButMustBeRedirect(string modelName)
        {
            // Only names without hyphens qualify. "kuga" can match, "kuga-hybrid" never does.
            return modelName.Count(ch => ch == '-') == 0
                && GetModels().Any(model => model.name.MakeSEOCompatible() == modelName.MakeSEOCompatible());
        }
    }
}
