/*
 * Supplies news items from a shared feed and a per-tenant dealer feed, caching each list under a
 * tenant-specific key and refetching when the entry is missing or reported stale. Raw responses
 * pass through ReplacePlaceHolders from the base service before parsing, so cached items already
 * hold the substituted text. GetNews and GetNewsDealer are the only paths to the data. The lookups
 * and URL-name checks call one of them and can therefore trigger an HTTP fetch. Both getters reuse
 * the _news field.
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

namespace Zalrador.Core.Services.News
{
    /// <summary>
    /// Manages Ford Italy News
    /// </summary>
    public class NewsService : BaseService, INewsService
    {
        private ICacheHandler _cache;
        private ILogger<NewsService> _logger;
        /// <summary>
        /// Overwritten by every getter call and fetch, for either feed.
        /// </summary>
        private IList<newsDto> _news;
        private Tenant _tenant;
        private ICompanyService _companyService;

        private readonly string CONTEXT = "NEWS";
        private readonly string CONTEXT_DEALER = "NEWSDEALER";
        private string CACHE_KEY = "";
        private string CACHE_KEY_DEALER = "";
        private string NEWS_URL = "";
        private string NEWS_URL_DEALER = "";

        public NewsService(IOptions<DataProvidersOptions> options, ICacheHandler cache, ICompanyService companyService, Tenant tenant, ILogger<NewsService> logger)
            : base (companyService, tenant)
        {
            this.NEWS_URL = options.Value.NewsAPI;
            this.NEWS_URL_DEALER = options.Value.NewsDealerAPI + tenant.ID;
            // For example, with tenant ID 7 the keys are NEWS_0_7 and NEWSDEALER_7, and the dealer
            // URL is the configured NewsDealerAPI value followed by 7.
            this.CACHE_KEY = this.CONTEXT + "_0_" + tenant.ID;
            this.CACHE_KEY_DEALER = this.CONTEXT_DEALER + "_" + tenant.ID;
            this._cache = cache;
            this._tenant = tenant;
            this._logger = logger;
            this._companyService = companyService;
        }

        private void FetchAndCache(bool onlyDealer = false)
        {
            var response = HttpHandler.GetAsync(onlyDealer ? this.NEWS_URL_DEALER : this.NEWS_URL).Result;
            if (response != "")
            {
                try
                {
                    // Replacement happens before both deserialization and caching, so the raw
                    // payload is never stored.
                    response = ReplacePlaceHolders(response);
                    this._news = JsonConvert.DeserializeObject<IList<newsDto>>(response);
                    this._cache.Set<IList<newsDto>>(onlyDealer ? CACHE_KEY_DEALER : CACHE_KEY, this._news);
                }
                catch (Exception ex)
                {
                    // The logged URL is the one actually requested. After a failure the empty list
                    // is not cached, so the next call fetches again.
                    this._logger.LogError(ex, "Error reading news from " + (onlyDealer ? this.NEWS_URL_DEALER : this.NEWS_URL));
                    this._news = new List<newsDto>();
                }
            }
            else
            {
                this._news = new List<newsDto>();
            }
        }

        public IList<newsDto> GetNews()
        {
            this._news = this._cache.Get<IList<newsDto>>(CACHE_KEY);
            if (this._news == null || this._cache.IsStaleCache(CONTEXT, this._tenant.ID))
            {
                this.FetchAndCache();
            }
            return this._news;
        }

        public IList<newsDto> GetNewsDealer()
        {
            this._news = this._cache.Get<IList<newsDto>>(CACHE_KEY_DEALER);
            // A stale entry is replaced by whatever the fetch yields, which is an empty list if
            // the feed returns nothing or fails to parse.
            if (this._news == null || this._cache.IsStaleCache(CONTEXT_DEALER, this._tenant.ID))
            {
                this.FetchAndCache(true);
            }
            return this._news;
        }

        /// <summary>
        /// Get a single news from the cached elements (or cache and return it). Null if not found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public newsDto GetANews(int id)
        {
            return this.GetNews().Where(p => p.id == id).FirstOrDefault();
        }

        public newsDto GetANewsDealer(int id)
        {
            return this.GetNewsDealer().Where(p => p.id == id).FirstOrDefault();
        }

        /// <summary>
        /// Given a string, returns true if is associated to a valid news
        /// </summary>
        /// <param name="newsName"></param>
        /// <returns></returns>
        public bool IsNewsNameValid(string newsName)
        {
            return GetNews().Any(n => n.urlName.MakeSEOCompatible() == newsName.MakeSEOCompatible());
        }
        public bool IsNewsNameDealerValid(string newsName)
        {
            return GetNewsDealer().Any(n => n.urlName.MakeSEOCompatible() == newsName.MakeSEOCompatible());
        }

        /// <summary>
        /// Given a string, returns tru if it may be teh correct name for a post-change news url
        /// </summary>
        /// <param name="newsName"></param>
        /// <returns></returns>
        public bool IsNewsNameValidButMustRedirect(string newsName)
        {
            // The && short-circuits, so a name containing any hyphen returns false without reading
            // the feed. For example, "spring-event" fails at once, while "springevent" is compared
            // against the dealer list, not the shared one.
            return newsName.Count(ch => ch == '-') == 0 && GetNewsDealer().Any(n => n.urlName.MakeSEOCompatible() == newsName.MakeSEOCompatible());
        }
    }
}
