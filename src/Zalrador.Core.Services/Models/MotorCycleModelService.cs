/*
 * Provides the motorcycle model range, fetched as JSON from one configured endpoint and cached
 * under a single key shared by all tenants, while staleness is still checked per tenant. Model
 * lookups, name checks and promotion linking all go through GetModels. Linked promotions merge
 * general and dealer offers from the offer service and keep those whose end date is not yet past.
 * They are then matched against the model's node key written as a lowercase hyphenated GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dratatro.umbraco.ModelsStandard.Gamma;
using dratatro.umbraco.ModelsStandard.Promozioni;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Offers;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Core.Services.Models
{
    public class MotorCycleModelService : IMotorCycleModelService
    {
        private readonly string CONTEXT = "MCMODELS";
        private string CACHE_KEY = "";
        private string MODELS_URL = "";
        private ICacheHandler _cache;
        private ILogger<MotorCycleModelService> _logger;
        private GammaDto _models;
        private Tenant _tenant;
        private IMotorCycleOfferService _offerService;
        private IMotorCycleService _vehicleService;

        public MotorCycleModelService(IOptions<DataProvidersOptions> options, ICacheHandler cache, IMotorCycleOfferService offerService, IMotorCycleService vehicleService, Tenant tenant, ILogger<MotorCycleModelService> logger)
        {
            MODELS_URL = options.Value.MotorCycleModelsAPI;
            // The key ends in 0 instead of a tenant id, giving MCMODELS_0, so every tenant reads
            // the same cached range.
            CACHE_KEY = CONTEXT + "_" + 0;
            _cache = cache;
            _tenant = tenant;
            _logger = logger;
            _offerService = offerService;
            _vehicleService = vehicleService;
        }

        private void FetchAndCache()
        {
            // Blocks on the async call through .Result. An empty string means the fetch failed.
            var strModels = HttpHandler.GetAsync(MODELS_URL).Result;

            // On a download or parse failure, an empty range with an empty Modelli list is used
            // but not cached.
            if (strModels != "")
            {
                try
                {
                    _models = JsonConvert.DeserializeObject<GammaDto>(strModels);
                    _cache.Set(CACHE_KEY, _models);
                }
                catch
                {
                    //in caso di errore nella deserializzazione costruisci un modello vuoto
                    _models = new()
                    {
                        Modelli = new List<Modello>()
                    };
                }
            }
            else
            {
                //in caso di errore nel prelievo costruisci un modello vuoto
                _models = new()
                {
                    Modelli = new List<Modello>()
                };
            }
        }

        public GammaDto GetModels()
        {
            _models = _cache.Get<GammaDto>(CACHE_KEY);
            // The stale check takes the tenant id even though the cache key does not.
            if (_models == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }

            return _models;
        }

        public Modello GetVehicleModelDetail(int modelNodeId)
        {
            // Returns the first model with the given node id, or null.
            return GetModels()
                    .Modelli.Where(m => m.node_id == modelNodeId).FirstOrDefault();
        }

        public IList<Promozione> GetLinkedPromos(int modelNodeId)
        {
            // DateTime.Parse uses the current culture, and an unparseable end date throws. An
            // offer ending exactly now or later is kept.
            var offers = _offerService.GetOffers().promozioni.Where(p => DateTime.Parse(p.promoEndDate) >= DateTime.Now).ToList();
            var dealerOffers = _offerService.GetOffersDealer().promozioni.Where(p => DateTime.Parse(p.promoEndDate) >= DateTime.Now).ToList();
            offers.AddRange(dealerOffers);
            Modello model = GetVehicleModelDetail(modelNodeId);
            // Offers match by exact string equality with the model's node key in D format, for
            // example lowercase with hyphens. When the model is not found, no offer matches and
            // the list is empty.
            return offers.Where(o => model != null && o.promoModel == model.node_key.ToString("D"))?.ToList();
        }

        public IList<Promozione> GetLinkedPromos(Guid modelNodeKey)
        {
            var offers = _offerService.GetOffers().promozioni.Where(p => DateTime.Parse(p.promoEndDate) >= DateTime.Now).ToList();
            var dealerOffers = _offerService.GetOffersDealer().promozioni.Where(p => DateTime.Parse(p.promoEndDate) >= DateTime.Now).ToList();
            offers.AddRange(dealerOffers);
            // Same filtering as the node-id overload, but the key is given directly, so no model
            // lookup is needed.
            return offers.Where(o => o.promoModel == modelNodeKey.ToString("D"))?.ToList();
        }

        public bool IsModelNameValid(string modelName)
        {
            // Both names pass through MakeSEOCompatible before the comparison, so the match is on
            // the normalized form.
            return GetModels().Modelli.Any(model=>model.node_url.MakeSEOCompatible()==modelName.MakeSEOCompatible());            
        }
    }
}
