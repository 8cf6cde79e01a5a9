/*
 * Serves a tenant's promotional offers and their categories, fetched as JSON from a public offers
 * endpoint or a tenant-specific dealer endpoint and kept in a shared cache. GetOffers and
 * GetOffersDealer are the only entry points to the data: they read the cache, call FetchAndCache
 * when the entry is missing or marked stale, and hand back the collection. Every other public
 * method builds on one of them, filtering by category, id, key or URL name, or assembling a
 * featured list. The public and dealer paths both write the same _offers field, so it always holds
 * whichever collection was loaded last.
 */
using lanbevan.umbraco.ModelsStandard;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrador.Core.Services.Offers
{
    public class OfferService : BaseService, IOfferService
    {
        private ICacheHandler _cache;
        private ILogger<OfferService> _logger;
        /// <summary>
        /// Overwritten by GetOffers, GetOffersDealer and FetchAndCache; it carries the loaded
        /// collection from FetchAndCache back to the caller.
        /// </summary>
        private PromoCategoriaDto _offers;
        private Tenant _tenant;
        private ICompanyService _companyService;
        /// <summary>
        /// Each context string serves as the prefix of its cache key and as the context passed to
        /// IsStaleCache.
        /// </summary>
        private readonly string CONTEXT = "OFFERS";
        private readonly string CONTEXT_DEALER = "OFFERSDEALER";
        private string CACHE_KEY = "";
        private string CACHE_KEY_DEALER = "";
        private string OFFERS_URL = "";
        private string OFFERS_URL_DEALER = "";

        public OfferService(IOptions<DataProvidersOptions> options,
            ICacheHandler cache, ICompanyService companyService, Tenant tenant, ILogger<OfferService> logger) : base(companyService, tenant)
        {
            OFFERS_URL = options.Value.OffersAPI;
            // Only the dealer URL gets the tenant ID appended, so the public offers URL is the
            // same for every tenant.
            OFFERS_URL_DEALER = options.Value.OffersDealerAPI + tenant.ID;
            // For tenant ID 7 the keys are "OFFERS_0_7" and "OFFERSDEALER_7", which keeps each
            // tenant's public and dealer data apart in the shared cache.
            CACHE_KEY = CONTEXT + "_0_" + tenant.ID;
            CACHE_KEY_DEALER = CONTEXT_DEALER + "_" + tenant.ID;
            _cache = cache;
            _tenant = tenant;
            _logger = logger;
            _companyService = companyService;
        }

        /// <summary>
        /// Ascending order by sortOrder, used by List.Sort in FetchAndCache.
        /// </summary>
        private int ComparisonHandler(promoDto p1, promoDto p2)
        {
            return p1.sortOrder.CompareTo(p2.sortOrder);
        }

        private void FetchAndCache(bool onlyDealer = false)
        {
            // Blocks on the asynchronous request by reading Result, so the caller's thread waits
            // for the HTTP response.
            var response = HttpHandler.GetAsync(onlyDealer ? OFFERS_URL_DEALER : OFFERS_URL).Result;

            // An empty response yields an empty collection for this call only; nothing is cached,
            // so the next call fetches again.
            if (response != "")
            {
                try
                {
                    // Placeholders are replaced in the raw JSON text, before deserialization.
                    response = ReplacePlaceHolders(response);

                    _offers = JsonConvert.DeserializeObject<PromoCategoriaDto>(response);

                    // Missing lists are replaced with empty ones so callers can enumerate
                    // promozioni and categorie without null checks.
                    if (_offers.promozioni == null) _offers.promozioni = new List<promoDto>();
                    if (_offers.categorie == null) _offers.categorie = new List<categoriaDto>();

                    // List.Sort is not stable, so promotions with equal sortOrder may come out in
                    // any relative order.
                    var sortedOffers = _offers.promozioni.ToList();
                    sortedOffers.Sort(ComparisonHandler);
                    _offers.promozioni = sortedOffers;

                    // Only a fully parsed and sorted collection reaches the cache; after a failure
                    // the cache entry is left as it was.
                    _cache.Set(onlyDealer ? CACHE_KEY_DEALER : CACHE_KEY, _offers);
                }
                catch (Exception ex)
                {
                    // A failed parse is logged with the URL used, and this call gets an empty
                    // collection.
                    _logger.LogError(ex, "Error reading offers from " + (onlyDealer ? OFFERS_URL_DEALER : OFFERS_URL));
                    _offers = new PromoCategoriaDto() { categorie = new List<categoriaDto>(), promozioni = new List<promoDto>() };
                }
            }
            else
            {
                _offers = new PromoCategoriaDto() { categorie = new List<categoriaDto>(), promozioni = new List<promoDto>() };
            }
        }

        public PromoCategoriaDto GetOffers()
        {
            _offers = _cache.Get<PromoCategoriaDto>(CACHE_KEY);

            // A refresh is triggered by a missing entry or by the cache reporting the OFFERS
            // context stale for this tenant.
            if (_offers == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache(false);
            }

            // As a last fallback, a fresh empty collection is returned instead of null.
            if (_offers == null) return new PromoCategoriaDto() { categorie = new List<categoriaDto>(), promozioni = new List<promoDto>() };

            return _offers;
        }

        public PromoCategoriaDto GetOffersDealer()
        {
            var blankCollection = new PromoCategoriaDto() { categorie = new List<categoriaDto>(), promozioni = new List<promoDto>() };

            _offers = _cache.Get<PromoCategoriaDto>(CACHE_KEY_DEALER);

            if (_offers == null || _cache.IsStaleCache(CONTEXT_DEALER, _tenant.ID))
            {
                FetchAndCache(true);
            }

            // Tenants with a Retailer always receive the blank collection, even though the dealer
            // data is still fetched and cached above.
            if (_offers == null || _tenant.Retailer != null) return blankCollection;

            return _offers;
        }

        public PromoCategoriaDto GetOffersByCategory(string category)
        {
            var offers = GetOffers();
            // Both sides pass through MakeSEOCompatible before comparison; the first matching
            // category wins.
            var categorydto = offers.categorie?.FirstOrDefault(c => c.urlName.MakeSEOCompatible() == category.MakeSEOCompatible());

            if (categorydto != null)
            {
                // A non-empty LinkedPromo takes precedence over idCategoria matching: promotions
                // follow LinkedPromo order, unresolved keys are skipped, and the result can hold
                // an empty promozioni list.
                if (categorydto.LinkedPromo != null && categorydto.LinkedPromo.Count > 0)
                {
                    var cat = new PromoCategoriaDto() { categorie = new List<categoriaDto>() { categorydto }, promozioni = new List<promoDto>() };

                    foreach (var keyGuid in categorydto.LinkedPromo)
                    {
                        var promoobj = offers.promozioni.FirstOrDefault(p => p.key == keyGuid);

                        if (promoobj != null) cat.promozioni.Add(promoobj);
                    }

                    return cat;
                }
                else
                {
                    // Without linked promotions, the category is returned only when at least one
                    // promotion has its key as idCategoria.
                    if (offers.promozioni != null && offers.promozioni.Any(p => p.idCategoria == categorydto.key))
                    {
                        return new PromoCategoriaDto()
                        {
                            categorie = new List<categoriaDto>() { categorydto },
                            promozioni = offers.promozioni?.Where(p => p.idCategoria == categorydto.key).ToList()
                        };
                    }
                }
            }

            // Null covers three cases: no category matches, there are no promotions, or no
            // promotion belongs to the category.
            return null;
        }

        public PromoCategoriaDto GetOffersDealerByCategory(string category)
        {
            var offers = GetOffersDealer();
            // The dealer variant ignores LinkedPromo and matches promotions only through
            // idCategoria.
            var categorydto = offers.categorie?.FirstOrDefault(c => c.urlName.MakeSEOCompatible() == category.MakeSEOCompatible());

            if (categorydto != null && offers.promozioni != null && offers.promozioni.Any(p => p.idCategoria == categorydto.key))
            {
                return new PromoCategoriaDto()
                {
                    categorie = new List<categoriaDto>() { categorydto },
                    promozioni = offers.promozioni?.Where(p => p.idCategoria == categorydto.key).ToList()
                };
            }

            return null;
        }

        public IList<categoriaDto> GetOffersCategories()
        {
            var offers = GetOffers();
            // This query is lazy and is enumerated again for each category tested below.
            var catGuids = offers.promozioni.Select(promo => promo.idCategoria);

            // A category is kept when some promotion references it, or when its LinkedPromo is
            // non-empty, even if none of those keys resolves.
            return offers.categorie.Where(cat => catGuids.Contains(cat.key) || (cat.LinkedPromo != null && cat.LinkedPromo.Count > 0)).ToList();
        }

        public IList<OfferDto> GetFeaturedOffers(int maxtake = 10)
        {
            var offerDto = new List<OfferDto>();
            var offers = GetOffers();
            // Featured offers come first, topped up with non-featured ones. With maxtake 10 and 3
            // inHome offers, 7 others are appended in sorted order; with 12 inHome offers, all 12
            // are returned untrimmed.
            var featuredOffers = offers.promozioni.Where(o => o.inHome).ToList();

            if (featuredOffers.Count() < maxtake)
            {
                featuredOffers.AddRange(offers.promozioni.Where(o => !o.inHome).Take(maxtake - featuredOffers.Count()));
            }

            foreach (var offer in featuredOffers)
            {
                offerDto.Add(new OfferDto()
                {
                    Offer = offer,
                    Category = offers.categorie.FirstOrDefault(c => c.key == offer.idCategoria)
                });
            }

            return offerDto;
        }

        public IList<OfferDto> GetFeaturedDealerOffers(int maxtake = 10)
        {
            var offerDto = new List<OfferDto>();
            var offers = GetOffersDealer();
            var featuredOffers = offers.promozioni.Where(o => o.inHome).ToList();

            if (featuredOffers.Count() < maxtake)
            {
                featuredOffers.AddRange(offers.promozioni.Where(o => !o.inHome).Take(maxtake - featuredOffers.Count()));
            }

            foreach (var offer in featuredOffers)
            {
                offerDto.Add(new OfferDto()
                {
                    Offer = offer,
                    Category = null
                });
            }

            return offerDto;
        }

        public OfferDto GetOffer(int id)
        {
            var offers = GetOffers();
            var offer = offers.promozioni.Where(p => p.id == id).FirstOrDefault();
            // The lookup runs before the null check; when no offer is found, offer?.idCategoria is
            // null and the result is discarded.
            var category = GetOffers().categorie.FirstOrDefault(c => c.key == offer?.idCategoria);

            if (offer == null) return null;

            return new OfferDto() { Offer = offer, Category = category };
        }

        public OfferDto GetOffer(Guid keyGuid)
        {
            var offers = GetOffers();
            var offer = offers.promozioni.Where(p => p.key == keyGuid).FirstOrDefault();
            var category = GetOffers().categorie.FirstOrDefault(c => c.key == offer?.idCategoria);

            if (offer == null) return null;

            return new OfferDto() { Offer = offer, Category = category };
        }

        public OfferDto GetOffer(string promoName)
        {
            var offers = GetOffers();
            // Matches on the normalized urlName, and the first match wins.
            var offer = offers.promozioni.FirstOrDefault(promo => promo.urlName.MakeSEOCompatible() == promoName.MakeSEOCompatible());
            var category = GetOffers().categorie.FirstOrDefault(c => c.key == offer?.idCategoria);

            if (offer == null) return null;

            return new OfferDto()
            {
                Offer = offer,
                Category = category
            };
        }

        public OfferDto GetOfferDealer(int id)
        {
            var offers = GetOffersDealer();
            var offer = offers.promozioni.Where(p => p.id == id).FirstOrDefault();

            // For Retailer tenants the dealer collection is empty, so every id yields null.
            if (offer == null) return null;

            return new OfferDto()
            {
                Offer = offer,
                Category = null
            };
        }

        public bool IsCategoryNameValid(string categoryName)
        {
            var cats = GetOffersCategories();

            // Validity follows GetOffersCategories, so a category with no promotions and no linked
            // keys counts as invalid.
            return (cats.Any(cat => cat.urlName.MakeSEOCompatible() == categoryName.MakeSEOCompatible()));
        }

        public bool IsPromoNameValid(string promoName)
        {
            var offers = GetOffers();

            return (offers.promozioni.Any(promo => promo.urlName.MakeSEOCompatible() == promoName.MakeSEOCompatible()));
        }

        public bool IsPromoNameValidButMustRedirect(string promoName)
        {
            var offers = GetOffers();

            // True only when the requested name contains no hyphen and still matches some
            // promotion's urlName after normalization.
            return (promoName.Count(ch => ch == '-') == 0 && offers.promozioni.Any(promo =>
                promo.urlName.MakeSEOCompatible() == promoName.MakeSEOCompatible()));
        }

        public bool IsPromoNameDealerValid(string promoName)
        {
            var offers = GetOffersDealer();

            return (offers.promozioni.Any(promo => promo.urlName.MakeSEOCompatible() == promoName.MakeSEOCompatible()));
        }

        public bool IsPromoNameDealerValidButMustRedirect(string promoName)
        {
            var offers = GetOffersDealer();

            // Same hyphen-free test as the public variant, applied to the dealer collection, which
            // is empty for Retailer tenants.
            return (promoName.Count(ch => ch == '-') == 0 && offers.promozioni.Any(promo =>
                promo.urlName.MakeSEOCompatible() == promoName.MakeSEOCompatible()));
        }
    }
}
