/*
 * Serves motorcycle promotions from two remote JSON feeds, a general one and one per dealer
 * tenant, through a shared cache. The public reads go through GetOffers or GetOffersDealer, which
 * load the cached PromozioniDto and call FetchAndCache when it is missing or the cache reports it
 * stale. The category, featured, lookup and validation methods then query the returned promozioni
 * list. Both feeds write into the same _offers field, so each public read reloads it rather than
 * relying on an earlier call.
 */
using dratatro.umbraco.ModelsStandard.Promozioni;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Zalrador.Core.Services.Offers
{
    public class MotorCycleOfferService : IMotorCycleOfferService
    {

        // ###########################################################################################
        // VARIABILI
        // ###########################################################################################

        // CONTEXT
        private readonly string CONTEXT = "MCOFFERS";
        private readonly string CONTEXT_DEALER = "MCOFFERSDEALER";


        private ICacheHandler _cache;
        private ILogger<MotorCycleOfferService> _logger;

        /// <summary>
        /// Set in the constructor: the general key ends in "_0" and so is the same for every
        /// tenant, while the dealer key ends in the tenant ID.
        /// </summary>
        private string CACHE_KEY = "";
        private string CACHE_KEY_DEALER = "";

        /// <summary>
        /// Holds the latest result of either feed and is overwritten at the start of GetOffers and
        /// GetOffersDealer, so it is not tied to one feed.
        /// </summary>
        private PromozioniDto _offers;
        private Tenant _tenant;       // Punto vendita
        private string OFFERS_URL = "";

        private string OFFERS_URL_DEALER = "";
        // ###########################################################################################
        // COSTRUTTORI
        // ###########################################################################################

        public MotorCycleOfferService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, ILogger<MotorCycleOfferService> logger)
        {
            OFFERS_URL = options.Value.MotorCycleOffersAPI;
            // The tenant ID is appended directly to the configured dealer URL, so that setting
            // must end where an ID can follow.
            OFFERS_URL_DEALER = options.Value.MotorCycleOffersDealerAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_0";
            CACHE_KEY_DEALER = CONTEXT_DEALER + "_" + tenant.ID;

            _cache = cache;
            _tenant = tenant;
            _logger = logger;
        }


        /// <summary>
        /// Orders by ascending node_sortOrder, so sort orders 3, 1, 2 come out as 1, 2, 3. Ties
        /// return 0, and List.Sort is not stable, so equal entries may change their relative order.
        /// </summary>
        private int ComparisonHandler(Promozione p1, Promozione p2)
        {
            if (p1.node_sortOrder > p2.node_sortOrder)
                return 1;
            else if (p1.node_sortOrder < p2.node_sortOrder)
                return -1;
            else
                return 0;
        }


        /// <summary>
        /// Blocks on the HTTP call through Result, then deserializes, sorts and caches the payload
        /// under the chosen feed's key. On an empty response or an exception while parsing or
        /// caching, _offers becomes an empty list that is not cached, so the next read tries the
        /// network again.
        /// </summary>
        private void FetchAndCache(bool onlyDealer = false)
        {
            // Recupero le info sulle offerte dal Web
            string info = HttpHandler.GetAsync(onlyDealer ? OFFERS_URL_DEALER : OFFERS_URL).Result;

            if (info != "")
            {
                try
                {
                    // Deserializzo il risultato
                    _offers = JsonConvert.DeserializeObject<PromozioniDto>(info);
                    // A payload without promozioni becomes an empty list, so sorting and the query
                    // methods do not meet null.
                    if (_offers.promozioni == null) _offers.promozioni = new List<Promozione>();
                    
                    // Copied into a List so it can be sorted in place before being assigned back.
                    var sortedOffers = _offers.promozioni.ToList();
                    sortedOffers.Sort((p1, p2) => ComparisonHandler(p1, p2));
                    _offers.promozioni = sortedOffers;

                    // Metto in cache
                    _cache.Set<PromozioniDto>(onlyDealer ? CACHE_KEY_DEALER : CACHE_KEY, _offers);
                }
                catch (Exception ex)
                {

                    _logger.LogError(ex, "MotorCycleOfferService fetch error.");
                    _offers = new PromozioniDto
                    {
                        promozioni = new List<Promozione>()
                    };
                }


            }
            else
            {
                _offers = new PromozioniDto
                {
                    promozioni = new List<Promozione>()
                };
            }
        }



        // ###########################################################################################
        // METODI PUBBLICI
        // ###########################################################################################

        public PromozioniDto GetOffers()
        {
            // Staleness is checked with CONTEXT and the tenant ID even though the general cache
            // key does not depend on the tenant.
            _offers = _cache.Get<PromozioniDto>(CACHE_KEY);

            // Se non ho il Payload o il timestamp mi indica che la cache è da aggiornare
            if (_offers == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache(onlyDealer: false);
            }

            if (_offers == null)
            {
                return new PromozioniDto { promozioni = new List<Promozione>() };
            }

            return _offers;
        }

        public PromozioniDto GetOffersDealer()
        {
            _offers = _cache.Get<PromozioniDto>(CACHE_KEY_DEALER);

            // Se non ho il Payload o il timestamp mi indica che la cache è da aggiornare
            if (_offers == null || _cache.IsStaleCache(CONTEXT_DEALER, _tenant.ID))
            {
                FetchAndCache(onlyDealer: true);
            }

            if (_offers == null)
            {
                return new PromozioniDto { promozioni = new List<Promozione>() };
            }


            return _offers;
        }



        public IList<Promozione> GetOffersByCategory(string category)
        {
            // Matches case-insensitively by lowering both sides and returns an empty list when
            // nothing matches.
            return GetOffers().promozioni.Where(p => p.promoCategory.ToLower() == category.ToLower()).ToList();
        }



        public IList<Promozione> GetOffersDealerByCategory(string category)
        {
            return GetOffersDealer().promozioni.Where(p => p.promoCategory.ToLower() == category.ToLower()).ToList();
        }


        public IList<string> GetOffersCategories()
        {
            // Carico l'elenco delle pormozioni
            var promozioni = GetOffers();
            // General-feed categories come first, then the dealer feed's, with duplicates kept and
            // no sorting.
            var promozCategories = promozioni.promozioni.Select(promo => promo.promoCategory).ToList();
            promozioni = GetOffersDealer();
            promozCategories.AddRange(promozioni.promozioni.Select(promo => promo.promoCategory));

            return promozCategories;
        }


        public IList<Promozione> GetFeaturedOffers(int maxtake = 10)
        {
            var offers = GetOffers();

            // Home-page offers come first, in sort order, and then non-home offers fill the list
            // up to maxtake. For example, 3 home offers with maxtake 10 get 7 others added, while
            // 12 home offers are all returned, because the cap only limits the filler.
            var featuredOffers = offers.promozioni.Where(o => o.inHome).ToList();
            
            if (featuredOffers.Count() < maxtake)
            {
                featuredOffers.AddRange(offers.promozioni.Where(o => o.inHome == false).Take(maxtake - featuredOffers.Count()));
            }

            return featuredOffers;
        }


        public IList<Promozione> GetFeaturedDealerOffers(int maxtake = 10)
        {
            var offers = GetOffersDealer();

            var featuredOffers = offers.promozioni.Where(o => o.inHome).ToList();

            if (featuredOffers.Count() < maxtake)
            {
                featuredOffers.AddRange(offers.promozioni.Where(o => o.inHome == false).Take(maxtake - featuredOffers.Count()));
            }

            return featuredOffers;
        }


        public Promozione GetOffer(int id)
        {

            // Returns the first offer with this node ID, or null when none matches.
            return GetOffers().promozioni.Where(p => p.node_id == id).FirstOrDefault();
        }

        public Promozione GetOfferDealer(int id)
        {

            return GetOffersDealer().promozioni.Where(p => p.node_id == id).FirstOrDefault();
        }


        public bool IsPromoNameValid(string promoName)
        {
            // Exact, case-sensitive comparison with node_url.
            return GetOffers().promozioni.Any(promo => promo.node_url == promoName);
        }


        public bool IsPromoNameDealerValid(string promoName)
        {
            return GetOffersDealer().promozioni.Any(promo => promo.node_url == promoName);
        }

    }
}
