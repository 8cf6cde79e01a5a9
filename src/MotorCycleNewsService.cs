/*
 * Serves motorcycle news events from two JSON feeds, one shared and one per-tenant dealer feed,
 * each cached and refetched when missing or reported stale. GetNews and GetNewsDealer read the
 * cache and call FetchAndCache with the matching flag when needed. Lookups and name checks build
 * on those two getters. Both getters write the same _news field, so it holds whichever feed was
 * read last.
 */
using dratatro.umbraco.ModelsStandard.News;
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

namespace Zalrador.Core.Services.News
{
    public class MotorCycleNewsService : IMotorCycleNewsService
    {
        private ICacheHandler _cache;
        private ILogger<MotorCycleNewsService> _logger;
        /// <summary>
        /// Working slot for the most recent result of either feed; each getter reloads it from the
        /// cache first.
        /// </summary>
        private NewsDto _news;
        private Tenant _tenant;

        private readonly string CONTEXT = "MCNEWS";
        private readonly string CONTEXT_DEALER = "MCNEWSDEALER";
        private string CACHE_KEY = "";
        private string CACHE_KEY_DEALER = "";
        private string NEWS_URL = "";
        private string NEWS_URL_DEALER = "";

        public MotorCycleNewsService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, ILogger<MotorCycleNewsService> logger)
        {
            this.NEWS_URL = options.Value.MotorCycleNewsAPI;
            // The dealer URL is the configured base followed by the tenant ID. The shared key
            // below has no tenant part, so all tenants read one cached entry even though staleness
            // is checked per tenant.
            this.NEWS_URL_DEALER = options.Value.MotorCycleNewsDealerAPI + tenant.ID;
            this.CACHE_KEY = this.CONTEXT + "_0";
            this.CACHE_KEY_DEALER = this.CONTEXT_DEALER + "_" + tenant.ID;
            this._cache = cache;
            this._tenant = tenant;
            this._logger = logger;
        }

        private void FetchAndCache(bool onlyDealer = false)
        {
            // .Result blocks the calling thread until the HTTP call completes. onlyDealer picks
            // both this URL and the cache key below.
            var response = HttpHandler.GetAsync(onlyDealer ? this.NEWS_URL_DEALER : this.NEWS_URL).Result;
            if (response != "")
            {
                try
                {
                    // Set runs only after deserialization succeeds. On a bad payload or an empty
                    // response, _news becomes an uncached empty event list, so the next call
                    // fetches again.
                    this._news = JsonConvert.DeserializeObject<NewsDto>(response);
                    this._cache.Set<NewsDto>(onlyDealer ? CACHE_KEY_DEALER : CACHE_KEY, this._news);
                }
                catch (Exception ex)
                {
                    this._logger.LogError(ex, "MotorCycleNewsService fetch error.");
                    this._news = new NewsDto() { Eventi = new List<Evento>() };
                }
            }
            else
            {
                this._news = new NewsDto() { Eventi = new List<Evento>() };
            }
        }

        public NewsDto GetNews()
        {
            this._news = this._cache.Get<NewsDto>(CACHE_KEY);
            if (this._news == null || this._cache.IsStaleCache(CONTEXT, this._tenant.ID))
            {
                this.FetchAndCache();
            }
            return this._news;
        }

        public NewsDto GetNewsDealer()
        {
            this._news = this._cache.Get<NewsDto>(CACHE_KEY_DEALER);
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
        public Evento GetANews(int id)
        {
            // Returns null when no event has the given node_id; it may trigger a fetch through
            // GetNews.
            return this.GetNews().Eventi.Where(p => p.node_id == id).FirstOrDefault();
        }

        public Evento GetANewsDealer(int id)
        {
            return this.GetNewsDealer().Eventi.Where(p => p.node_id == id).FirstOrDefault();
        }

        /// <summary>
        /// Given a string, returns true if is associated to a valid Motorcycle news
        /// </summary>
        /// <param name="newsName"></param>
        /// <returns></returns>
        public bool IsNewsNameValid(string newsName)
        {
            // Both sides go through MakeSEOCompatible, so the match depends on the normalized
            // forms rather than the raw strings.
            return GetNews().Eventi.Any(n => n.node_url.MakeSEOCompatible() == newsName.MakeSEOCompatible());
        }
        public bool IsNewsNameDealerValid(string newsName)
        {
            return GetNewsDealer().Eventi.Any(n => n.node_url.MakeSEOCompatible() == newsName.MakeSEOCompatible());
        }
    }
}
