/*
 * Retrieves a dealer branch's rating and paged review summaries from a remote ratings API and
 * caches each response. Both public getters check the cache first. On a miss they call a fetch
 * method, which logs in through GetAuthToken, sends the token in an Authorization header,
 * deserializes the reply and caches it. Results come back through the fields _ratingBranchDTO and
 * _reviewSummaryDTO, so rejected input returns a value left from an earlier call, and a failed
 * fetch after a cache miss returns null. Cache keys begin with "RATINGS_" followed by the branch
 * ID, with no tenant part.
 */
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.MultiTenancy;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Microsoft.Extensions.Options;

namespace Zalrador.Core.Services.Ratings
{
    public class PodiumRatingsService : IRatingsService
    {
        private ILogger<PodiumRatingsService> _logger;
        private Tenant _tenant;

        private ICacheHandler _cache;

        /// <summary>
        /// Each request overwrites this field, including the auth call, so it only ever holds the
        /// latest reply.
        /// </summary>
        private HttpResponseMessage _response;
        private string _authToken;

        private readonly string CONTEXT = "RATINGS";
        private string CACHE_KEY = "";

        private string RATINGS_AUTH_URL = "";
        private string RATINGS_URL = "";

        private string _username = "";
        private string _password = "";

        /// <summary>
        /// One static handler is shared by every HttpClient created here. Each client passes
        /// disposeHandler false, so disposing it leaves the shared handler usable.
        /// </summary>
        private static HttpClientHandler _clientHandler = new HttpClientHandler();
        private RatingBranchDTO _ratingBranchDTO;
        private ReviewSummaryDTO _reviewSummaryDTO;

        public PodiumRatingsService(IOptions<PodiumRatingsServiceOptions> ratingOptions, ICacheHandler cache, Tenant tenant, ILogger<PodiumRatingsService> logger)
        {
            RATINGS_AUTH_URL = ratingOptions.Value.PodiumRatingAuthAPI;
            RATINGS_URL = ratingOptions.Value.PodiumRatingAPI;

            CACHE_KEY = CONTEXT + "_";

            _cache = cache;
            _tenant = tenant;
            _logger = logger;

            _username = ratingOptions.Value.username;
            _password = ratingOptions.Value.password;
        }

        public RatingBranchDTO GetRating(string dealerIdBranch)
        {
            if (!string.IsNullOrWhiteSpace(dealerIdBranch))
            {
                // A blank ID skips both the cache and the fetch and returns the field's current
                // value.
                _ratingBranchDTO = _cache.Get<RatingBranchDTO>(CACHE_KEY + dealerIdBranch);
                if (_ratingBranchDTO == null)
                {
                    FetchAndCache(dealerIdBranch);
                }
            }

            return _ratingBranchDTO;
        }

        public ReviewSummaryDTO GetReviews(string dealerIdBranch, string type = "", bool fetchAll = false, int pageSize = 10, int pageNumber = 1)
        {
            if (!string.IsNullOrWhiteSpace(dealerIdBranch) && pageNumber > 0 && pageSize > 0)
            {
                // Non-positive page size or page number is rejected like a blank ID. The key
                // encodes every argument, so each combination is cached separately: ID 123, type
                // "sales", fetchAll false, size 10, page 1 gives
                // RATINGS_123_sales_False_10_1_REVIEW.
                _reviewSummaryDTO = _cache.Get<ReviewSummaryDTO>(CACHE_KEY + dealerIdBranch + "_" + type + "_" + fetchAll.ToString() + "_" + pageSize + "_" + pageNumber + "_REVIEW");
                if (_reviewSummaryDTO == null)
                {
                    FetchAndCacheReviews(dealerIdBranch, type, fetchAll, pageSize, pageNumber);
                }
            }
            return _reviewSummaryDTO;
        }

        private void FetchAndCache(string dealerIdBranch)
        {
            // A new token is requested before every fetch. A null token means login failed and was
            // already logged, so no request is sent.
            _authToken = GetAuthToken();
            if (_authToken != null)
            {
                using (HttpClient client = new HttpClient(_clientHandler, false))
                {
                    try
                    {
                        // The token is sent as the raw header value, with no scheme prefix.
                        client.DefaultRequestHeaders.Add("Authorization", _authToken);

                        _response = client.GetAsync(RATINGS_URL + dealerIdBranch).Result;
                        // A non-success status throws here and is caught below, so nothing is
                        // cached. Because the getter already stored the cache miss in the field,
                        // GetRating then returns null.
                        _response.EnsureSuccessStatusCode();
                        _ratingBranchDTO = JsonConvert.DeserializeObject<RatingBranchDTO>(_response.Content.ReadAsStringAsync().Result);
                        // The branch ID is appended to a fixed dealer-locator link before caching,
                        // so cached entries already carry it.
                        _ratingBranchDTO.FordDealerLocatorURL = "https://www.ford.it/dealer-locator#/dealer/FordIJ" + dealerIdBranch + "%20%20ITA";

                        _cache.Set<RatingBranchDTO>(CACHE_KEY + dealerIdBranch, _ratingBranchDTO);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Podium RATING FETCH Exception for ID:" + dealerIdBranch + " and for DEALER:" + _tenant.Name + "/" + _tenant.IdFord);
                    }
                }
            }
        }

        private void FetchAndCacheReviews(string dealerIdBranch, string type, bool fetchAll, int pageSize, int pageNumber)
        {
            _authToken = GetAuthToken();
            if (_authToken != null)
            {
                using (HttpClient client = new HttpClient(_clientHandler, false))
                {
                    try
                    {
                        client.DefaultRequestHeaders.Add("Authorization", _authToken);

                        // Example: ID 123, size 10, page 1 gives RATINGS_URL +
                        // "123/reviews?pageSize=10&pageNumber=1&sort=date:desc", newest reviews
                        // first.
                        var fetchURL = RATINGS_URL + dealerIdBranch + "/reviews?pageSize=" + pageSize + "&pageNumber=" + pageNumber + "&sort=date:desc";
                        if (!string.IsNullOrEmpty(type))
                        {
                            // Only "sales" or "service", in any casing, adds a lowercase type
                            // filter. Any other non-empty type is left out of the URL but is still
                            // part of the cache key.
                            if (type.ToLower().Equals("sales") || type.ToLower().Equals("service"))
                            {
                                fetchURL += "&type=" + type.ToLower();
                            }
                        }

                        _response = client.GetAsync(fetchURL).Result;
                        if (_response.IsSuccessStatusCode)
                        {
                            _reviewSummaryDTO = JsonConvert.DeserializeObject<ReviewSummaryDTO>(_response.Content.ReadAsStringAsync().Result);
                            // With fetchAll, when the total exceeds the returned page size, the
                            // query is rewritten to page 1 with a size equal to the total. For
                            // example, size 10 with 37 items refetches with
                            // pageSize=37&pageNumber=1. If that second request fails, the first
                            // page is kept and cached.
                            if (fetchAll && _reviewSummaryDTO.meta.totalItems > _reviewSummaryDTO.meta.page.size)
                            {
                                _response = client.GetAsync(fetchURL.Replace("?pageSize=" + pageSize + "&pageNumber=" + pageNumber, "?pageSize=" + _reviewSummaryDTO.meta.totalItems + "&pageNumber=1")).Result;
                                if (_response.IsSuccessStatusCode)
                                {
                                    _reviewSummaryDTO = JsonConvert.DeserializeObject<ReviewSummaryDTO>(_response.Content.ReadAsStringAsync().Result);
                                }
                            }
                            // Uses the same key the getter built from the original arguments, so a
                            // fetchAll result is stored under the requested page size and number.
                            _cache.Set<ReviewSummaryDTO>(CACHE_KEY + dealerIdBranch + "_" + type + "_" + fetchAll.ToString() + "_" + pageSize + "_" + pageNumber + "_REVIEW", _reviewSummaryDTO);
                        }
                        else
                        {
                            // A non-success status is logged as a warning instead of throwing.
                            // Nothing is cached, and the getter returns null.
                            _logger.LogWarning("Podium REVIEWS FETCH StatusCode Error for ID:" + dealerIdBranch + " and for DEALER:" + _tenant.Name + "/" + _tenant.IdFord + " - Status code: " + _response.StatusCode.ToString() + " - PageSize: " + pageSize + " - PageNumber: " + pageNumber);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Podium REVIEWS FETCH Exception for ID:" + dealerIdBranch + " and for DEALER:" + _tenant.Name + "/" + _tenant.IdFord);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the configured credentials as JSON fields email and password and reads user.token
        /// from the reply. Any failure, including a reply without a user object, is logged and
        /// returns null.
        /// </summary>
        private string GetAuthToken()
        {
            using (HttpClient client = new HttpClient(_clientHandler, false))
            {
                try
                {
                    var content = new StringContent(JsonConvert.SerializeObject(new { email = _username, password = _password }), Encoding.UTF8, "application/json");
                    _response = client.PostAsync(RATINGS_AUTH_URL, content).Result;
                    return JsonConvert.DeserializeObject<PodiumAuthDTO>(_response.Content.ReadAsStringAsync().Result).user.token;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Podium AUTH Exception");

                    return null;
                }
            }
        }
    }
}
