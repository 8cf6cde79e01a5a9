/*
 * Fetches a branch's rating and its paged reviews from a remote ratings API and keeps the results
 * in the cache handler under keys that begin with "RATINGS_". Each public getter first looks in
 * the cache and only on a miss calls its FetchAndCache method. That method gets a fresh access
 * token from GetAuthToken, issues a blocking GET, deserializes the JSON and stores it. Results
 * travel back through the instance fields _ratingBranchDTO and _reviewSummaryDTO, which the fetch
 * methods set and the getters then return. HTTP failures and exceptions are logged as warnings and
 * are not thrown to the caller.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Zalrador.Core.Data.Models;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.CacheService;
using Microsoft.Extensions.Caching.Memory;
using Zalrador.Core.Services.Vehicles;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.MultiTenancy;

namespace Zalrador.Core.Services.Ratings
{
    public class DominionRatingsService: IRatingsService
    {
        #region constants
        private readonly string CONTEXT = "RATINGS";
        /// <summary>
        /// Static, so every instance shares one handler; each HttpClient is built with
        /// disposeHandler false, so disposing a per-call client leaves this handler usable for
        /// later requests.
        /// </summary>
        private static HttpClientHandler _clientHandler = new HttpClientHandler();
        #endregion
        #region urls
        private string CACHE_KEY = "";
        private string RATINGS_AUTH_URL = "";
        private string RATINGS_URL = "";
        #endregion
        #region parameters
        private string _username = "";
        private string _password = "";
        private string _client_id = "";
        private string _client_secret = "";
        private string _authToken;
        #endregion
        private ILogger<DominionRatingsService> _logger;
        private Tenant _tenant;
        private ICacheHandler _cache;
        /// <summary>
        /// Holds the most recent HTTP response, overwritten by every request, including the auth
        /// POST made before each fetch.
        /// </summary>
        private HttpResponseMessage _response;
        private RatingBranchDTO _ratingBranchDTO;
        private ReviewSummaryDTO _reviewSummaryDTO;
        /// <summary>
        /// Copies the endpoint URLs and credentials out of the options once; the tenant is used
        /// only in log messages.
        /// </summary>
        public DominionRatingsService(IOptions<DominionRatingsServiceOptions> ratingOptions, ICacheHandler cache, Tenant tenant, ILogger<DominionRatingsService> logger)
        {
            RATINGS_AUTH_URL = ratingOptions.Value.DominionRatingAuthAPI;
            RATINGS_URL = ratingOptions.Value.DominionRatingAPI;
            CACHE_KEY = CONTEXT + "_";
            _cache = cache;
            _tenant = tenant;
            _logger = logger;

            _username = ratingOptions.Value.username;
            _password = ratingOptions.Value.password;
            _client_id = ratingOptions.Value.client_id;
            _client_secret = ratingOptions.Value.client_secret;
        }

        /// <summary>
        /// A null, empty or whitespace id skips both cache and fetch; otherwise the key is the
        /// prefix plus the id, e.g. "123" gives "RATINGS_123".
        /// </summary>
        public RatingBranchDTO GetRating(string dealerIdBranch)
        {
            if (!string.IsNullOrWhiteSpace(dealerIdBranch)) 
            {
                _ratingBranchDTO = _cache.Get<RatingBranchDTO>(CACHE_KEY + dealerIdBranch);
                if (_ratingBranchDTO == null)
                {
                    FetchAndCacheRating(dealerIdBranch);
                }
            }
            return _ratingBranchDTO;
        }
        /// <summary>
        /// The cache key includes every argument, so each type, mode and page is cached separately;
        /// e.g. ("123", "sales", false, 10, 1) gives "RATINGS_123_sales_False_10_1_REVIEW". A page
        /// number or page size of zero or less skips cache and fetch.
        /// </summary>
        public ReviewSummaryDTO GetReviews(string dealerIdBranch, string type = "", bool fetchAll = false, int pageSize = 10, int pageNumber = 1)
        {
            if (!string.IsNullOrWhiteSpace(dealerIdBranch) && pageNumber > 0 && pageSize > 0)
            {
                _reviewSummaryDTO = _cache.Get<ReviewSummaryDTO>(CACHE_KEY + dealerIdBranch + "_" + type + "_" + fetchAll.ToString() + "_" + pageSize + "_" + pageNumber + "_REVIEW");
                if (_reviewSummaryDTO == null)
                {
                    FetchAndCacheReviews(dealerIdBranch, type, fetchAll, pageSize, pageNumber);
                }
            }
            return _reviewSummaryDTO;
        }

        private void FetchAndCacheRating(string dealerIdBranch)
        {

            // A token is requested for every fetch and not reused; null means authentication
            // failed, and nothing is requested.
            _authToken = GetAuthToken();
            if (_authToken != null)
            {
                using (var client = new HttpClient(_clientHandler, false))
                {
                    try
                    {
                        // RATINGS_URL is concatenated directly with the id, so it must already end
                        // with a path separator; the token travels in the query string.
                        _response = client.GetAsync(RATINGS_URL + dealerIdBranch + "/ratings.json?access_token=" + _authToken).Result;
                        if (_response.IsSuccessStatusCode)
                        {
                            _ratingBranchDTO = JsonConvert.DeserializeObject<RatingBranchDTO>(_response.Content.ReadAsStringAsync().Result);
                            // Set before caching, so later cache hits return the locator link
                            // built from the branch id as well.
                            _ratingBranchDTO.FordDealerLocatorURL = "https://www.ford.it/dealer-locator#/dealer/FordIJ"+ dealerIdBranch+ "%20%20ITA";
                            _cache.Set<RatingBranchDTO>(CACHE_KEY + dealerIdBranch, _ratingBranchDTO);
                        }
                        else
                        {
                            _logger.LogWarning("Dominion RATING FETCH StatusCode Error for ID:" + dealerIdBranch + " and for DEALER:" + _tenant.Name + "/" + _tenant.IdFord + " - Status code: " + _response.StatusCode.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e, "Dominion RATING FETCH Exception for ID:" + dealerIdBranch + " and for DEALER:" + _tenant.Name + "/" + _tenant.IdFord);
                    }
                }
            }
        }
        private void FetchAndCacheReviews(string dealerIdBranch, string type, bool fetchAll, int pageSize, int pageNumber)
        {
            _authToken = GetAuthToken();
            if (_authToken != null)
            {
                using (var client = new HttpClient(_clientHandler, false))
                {
                    try
                    {
                        // Reviews are requested newest first.
                        var fetchURL = RATINGS_URL + dealerIdBranch + "/reviews.json?access_token=" + _authToken + "&pageSize=" + pageSize + "&pageNumber=" + pageNumber + "&sort=date:desc";
                        if(!string.IsNullOrEmpty(type)) 
                        {
                            // Matched case-insensitively; any other type value is left out of the
                            // request but still forms part of the cache key.
                            if (type.ToLower().Equals("sales") || type.ToLower().Equals("service"))
                            {
                                fetchURL += "&type=" + type.ToLower();
                            }
                        }

                        _response = client.GetAsync(fetchURL).Result;
                        if (_response.IsSuccessStatusCode)
                        {
                            _reviewSummaryDTO = JsonConvert.DeserializeObject<ReviewSummaryDTO>(_response.Content.ReadAsStringAsync().Result);
                            // In fetchAll mode, when the total exceeds the page size, one more
                            // request asks for everything at once; e.g. 37 total with size 10
                            // becomes pageSize=37&pageNumber=1. If that request fails, the first
                            // page is kept and cached.
                            if (fetchAll && _reviewSummaryDTO.meta.totalItems > _reviewSummaryDTO.meta.page.size)
                            {
                                // Replace only works because this substring is composed exactly as
                                // on the URL line above.
                                _response = client.GetAsync(fetchURL.Replace("&pageSize=" + pageSize + "&pageNumber=" + pageNumber, "&pageSize=" + _reviewSummaryDTO.meta.totalItems + "&pageNumber=1")).Result;
                                if (_response.IsSuccessStatusCode)
                                {
                                    _reviewSummaryDTO = JsonConvert.DeserializeObject<ReviewSummaryDTO>(_response.Content.ReadAsStringAsync().Result);
                                }
                            }
                            // This key must match the one GetReviews reads, or cached entries are
                            // never found.
                            _cache.Set<ReviewSummaryDTO>(CACHE_KEY + dealerIdBranch + "_" + type + "_" + fetchAll.ToString() + "_" + pageSize + "_" + pageNumber + "_REVIEW", _reviewSummaryDTO);
                        }
                        else
                        {
                            _logger.LogWarning("Dominion REVIEWS FETCH StatusCode Error for ID:" + dealerIdBranch + " and for DEALER:" + _tenant.Name + "/" + _tenant.IdFord + " - Status code: " + _response.StatusCode.ToString() + " - PageSize: " + pageSize + " - PageNumber: " + pageNumber);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e, "Dominion RATING FETCH Exception for ID:" + dealerIdBranch + " and for DEALER:" + _tenant.Name + "/" + _tenant.IdFord);
                    }
                }
            }
        }
        /// <summary>
        /// Posts the client credentials and user login as a URL-encoded form, passing null values
        /// as empty strings. Returns access_token from the JSON reply, or null on a non-success
        /// status or any exception.
        /// </summary>
        private string GetAuthToken()
        {
            using (var client = new HttpClient(_clientHandler,false)) 
            {
                try
                {
                    var form = new StringContent("client_id=" + Uri.EscapeDataString(_client_id ?? "") + "&client_secret=" + Uri.EscapeDataString(_client_secret ?? "") + "&email=" + Uri.EscapeDataString(_username ?? "") + "&password=" + Uri.EscapeDataString(_password ?? ""), Encoding.ASCII, "application/x-www-form-urlencoded");
                   
                    _response = client.PostAsync(RATINGS_AUTH_URL, form).Result;
                    if (_response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<DominionAuthResponse>(_response.Content.ReadAsStringAsync().Result).access_token;
                    }
                    else 
                    {
                        _logger.LogWarning("Dominion AUTH Exception -> Status code is:");
                        return null;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogWarning(e, "Dominion AUTH Exception");
                    return null;
                }
            }
        }
    }
}
