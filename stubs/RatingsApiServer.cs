// Stand-in for the Podium and Dominion review APIs (auth, dealer rating, dealer reviews), answering from the
// reviews per dealer id that a test or the example gave it: rating and counts computed from them, reviews
// filtered by type, sorted by date and paged. A wrong login is refused (401), and so is an unknown token.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalrador.Core.Services.Ratings;

namespace Stubs
{
    public static class RatingsApiServer
    {
        public const string PodiumAuthPath = "/podium/auth";
        public const string PodiumRatingsPath = "/podium/ratings/";
        public const string DominionAuthPath = "/dominion/oauth/token";
        public const string DominionDealersPath = "/dominion/dealers/";

        /// <param name="reviews">The reviews of each dealer id; read at every request, so a caller may change them.</param>
        public static StubServer Start(IDictionary<string, List<ReviewInfoDTO>> reviews, string email, string password, string clientId, string clientSecret)
        {
            var tokens = new ConcurrentDictionary<string, string>();
            string Issue(string api)
            {
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = api;
                return token;
            }
            IResult Answer(string api, string token, string id, Func<List<ReviewInfoDTO>, object> body)
            {
                if (token == null || !tokens.TryGetValue(token, out string issuer) || issuer != api)
                {
                    return Results.Json(new { error = "invalid token" }, statusCode: 401);
                }
                return reviews.TryGetValue(id, out var list) ? Results.Text(JsonConvert.SerializeObject(body(list)), "application/json") : Results.NotFound();
            }

            return new StubServer(app =>
            {
                app.MapPost(PodiumAuthPath, (HttpRequest request) =>
                {
                    var login = JObject.Parse(new StreamReader(request.Body).ReadToEndAsync().Result);
                    return (string)login["email"] == email && (string)login["password"] == password
                        ? Results.Json(new { user = new { id = 1, email, token = Issue("podium") } })
                        : Results.Json(new { error = "invalid credentials" }, statusCode: 401);
                });
                app.MapGet(PodiumRatingsPath + "{id}", (HttpRequest request, string id) =>
                    Answer("podium", request.Headers.Authorization, id, Rating));
                app.MapGet(PodiumRatingsPath + "{id}/reviews", (HttpRequest request, string id) =>
                    Answer("podium", request.Headers.Authorization, id, list => Reviews(list, request.Query)));

                app.MapPost(DominionAuthPath, (HttpRequest request) =>
                {
                    var form = QueryHelpers.ParseQuery(new StreamReader(request.Body).ReadToEndAsync().Result);
                    return form["client_id"] == clientId && form["client_secret"] == clientSecret && form["email"] == email && form["password"] == password
                        ? Results.Json(new { access_token = Issue("dominion"), refresh_token = Guid.NewGuid().ToString("N"), expires_in = 3600 })
                        : Results.Json(new { error = "invalid_client" }, statusCode: 401);
                });
                app.MapGet(DominionDealersPath + "{id}/ratings.json", (HttpRequest request, string id) =>
                    Answer("dominion", request.Query["access_token"], id, Rating));
                app.MapGet(DominionDealersPath + "{id}/reviews.json", (HttpRequest request, string id) =>
                    Answer("dominion", request.Query["access_token"], id, list => Reviews(list, request.Query)));
            });
        }

        private static object Rating(List<ReviewInfoDTO> list)
        {
            object Part(IEnumerable<ReviewInfoDTO> part) => new { count = part.Count(), rating = Average(part) };
            return new
            {
                totalCount = list.Count,
                totalRating = Average(list),
                sales = Part(list.Where(r => r.type == "sales")),
                service = Part(list.Where(r => r.type == "service")),
            };
        }

        private static double? Average(IEnumerable<ReviewInfoDTO> reviews)
        {
            return reviews.Any() ? Math.Round(reviews.Average(r => r.rating), 1) : null;
        }

        private static object Reviews(List<ReviewInfoDTO> list, IQueryCollection query)
        {
            int size = int.TryParse(query["pageSize"], out int s) && s > 0 ? s : 10;
            int number = int.TryParse(query["pageNumber"], out int n) && n > 0 ? n : 1;
            string type = query["type"];
            var selected = list.Where(r => string.IsNullOrEmpty(type) || string.Equals(r.type, type, StringComparison.OrdinalIgnoreCase)).ToList();
            if (query["sort"] == "date:desc")
            {
                selected = selected.OrderByDescending(r => r.submittedAt ?? r.createdAt).ToList();
            }
            else if (query["sort"] == "date:asc")
            {
                selected = selected.OrderBy(r => r.submittedAt ?? r.createdAt).ToList();
            }
            return new
            {
                meta = new { totalItems = selected.Count, page = new { number, size, total = (selected.Count + size - 1) / size } },
                reviews = selected.Skip((number - 1) * size).Take(size),
            };
        }
    }
}
