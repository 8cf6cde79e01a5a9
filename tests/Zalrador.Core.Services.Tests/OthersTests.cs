/*
 * Tests three kinds of services: the two ratings providers, PDF conversion and cache-update
 * notifications. Each ratings test is a theory run once for Podium and once for Dominion against
 * RatingsApiServer. That stub is fed the _reviews dictionary and the credentials below, and the
 * same expectations must hold for both providers. PDF output is decoded with Latin-1 and searched
 * as text for drawing operators and metadata. The notification tests use a per-instance SQLite
 * file set through DataConnection.SETTING, and Dispose stops the stub and deletes that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Stubs;
using Xunit;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.PdfService;
using Zalrador.Core.Services.Ratings;

namespace Zalrador.Core.Services.Tests
{
    /// <summary>Ratings and reviews (Podium, Dominion), PDF, cache-update notifications.</summary>
    public class OthersTests : IDisposable
    {
        /// <summary>
        /// The credentials the stub accepts; giving any other password makes the login fail.
        /// </summary>
        private const string Email = "dealer@esempio.it", Password = "segreta", ClientId = "client", ClientSecret = "secret";
        private readonly Tenant _tenant = new Tenant { ID = "1001", IdFord = "100", Name = "Autosalone Test" };
        /// <summary>
        /// Handed to the stub, and one test appends to it after the first fetch to check that the
        /// cache holds the old result.
        /// </summary>
        private readonly Dictionary<string, List<ReviewInfoDTO>> _reviews;
        private readonly StubServer _ratingsApi;
        /// <summary>
        /// A unique file for each test instance, so notification rows never carry over between
        /// tests.
        /// </summary>
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "zalrador-others-" + Guid.NewGuid().ToString("N") + ".db");

        public OthersTests()
        {
            // Dealer 100: sales 1, 3, 5 and service 2, 4, dated in id order, listed out of order.
            _reviews = new Dictionary<string, List<ReviewInfoDTO>>
            {
                ["100"] = new[] { 3, 1, 5, 2, 4 }.Select(id => Review(id, id % 2 == 1 ? "sales" : "service", id == 4 ? 3 : id == 1 || id == 5 ? 5 : 4)).ToList(),
                ["200"] = new List<ReviewInfoDTO> { Review(9, "service", 2) },
            };
            _ratingsApi = RatingsApiServer.Start(_reviews, Email, Password, ClientId, ClientSecret);
            Environment.SetEnvironmentVariable(DataConnection.SETTING, "Data Source=" + _dbFile);
        }

        public void Dispose()
        {
            _ratingsApi.Dispose();
            Environment.SetEnvironmentVariable(DataConnection.SETTING, null);
            File.Delete(_dbFile);
        }

        /// <summary>
        /// The month of submittedAt is the id, so date order is id order, and newest first means
        /// the highest id first.
        /// </summary>
        private static ReviewInfoDTO Review(int id, string type, float rating)
        {
            return new ReviewInfoDTO { id = id, type = type, rating = rating, author = "Autore " + id, submittedAt = new DateTime(2024, id, 1) };
        }

        /// <summary>
        /// Any provider name other than "podium" builds the Dominion service. baseUrl lets a test
        /// point either service at another stub.
        /// </summary>
        private IRatingsService Ratings(string provider, ICacheHandler cache, string password = Password, string baseUrl = null)
        {
            baseUrl = baseUrl ?? _ratingsApi.BaseUrl;
            if (provider == "podium")
            {
                return new PodiumRatingsService(Options.Create(new PodiumRatingsServiceOptions
                {
                    username = Email,
                    password = password,
                    PodiumRatingAuthAPI = baseUrl + RatingsApiServer.PodiumAuthPath,
                    PodiumRatingAPI = baseUrl + RatingsApiServer.PodiumRatingsPath,
                }), cache, _tenant, NullLogger<PodiumRatingsService>.Instance);
            }
            return new DominionRatingsService(Options.Create(new DominionRatingsServiceOptions
            {
                username = Email,
                password = password,
                client_id = ClientId,
                client_secret = ClientSecret,
                DominionRatingAuthAPI = baseUrl + RatingsApiServer.DominionAuthPath,
                DominionRatingAPI = baseUrl + RatingsApiServer.DominionDealersPath,
            }), cache, _tenant, NullLogger<DominionRatingsService>.Instance);
        }

        private static int[] Ids(ReviewSummaryDTO page)
        {
            return page.Reviews.Select(r => r.id).ToArray();
        }

        private static string Text(byte[] pdf)
        {
            // Latin-1 maps each byte to one character, so the PDF bytes can be searched as text
            // without decoding errors.
            return Encoding.Latin1.GetString(pdf);
        }

        // O1: a dealer's rating and its first reviews page, newest first.
        [Theory]
        [InlineData("podium")]
        [InlineData("dominion")]
        public void Ratings_DealerRatingAndReviewsPage(string provider)
        {
            var service = Ratings(provider, BasicsTests.NewCache());

            // Dealer 100's ratings are 5, 4, 5 for sales (ids 1, 3, 5) and 4, 3 for service (2,
            // 4). That gives a total of 21 / 5 = 4.2, sales 14 / 3 ≈ 4.7 and service 3.5.
            var rating = service.GetRating("100");
            Assert.Equal(5, rating.totalCount);
            Assert.Equal(4.2, rating.totalRating);
            Assert.Equal((3, 4.7), (rating.sales.count, rating.sales.rating));
            Assert.Equal((2, 3.5), (rating.service.count, rating.service.rating));
            Assert.Contains("FordIJ100", rating.FordDealerLocatorURL);

            var page = service.GetReviews("100");
            Assert.Equal(5, page.meta.totalItems);
            // Newest first: ids 5 down to 1.
            Assert.Equal(new[] { 5, 4, 3, 2, 1 }, Ids(page));
        }

        [Theory]
        [InlineData("podium")]
        [InlineData("dominion")]
        public void Ratings_CachedPerDealer(string provider)
        {
            var service = Ratings(provider, BasicsTests.NewCache());
            Assert.Equal(5, service.GetRating("100").totalCount);

            _reviews["100"].Add(Review(6, "sales", 1));
            // Review 6 was added, but the same service still reports 5, so dealer 100's rating
            // came from the cache.
            Assert.Equal(5, service.GetRating("100").totalCount);
            // Another dealer ID is fetched separately: one service review rated 2.
            Assert.Equal(1, service.GetRating("200").totalCount);
            Assert.Equal(2.0, service.GetRating("200").totalRating);
            // A service with a new cache sees the added review.
            Assert.Equal(6, Ratings(provider, BasicsTests.NewCache()).GetRating("100").totalCount);
        }

        [Theory]
        [InlineData("podium")]
        [InlineData("dominion")]
        public void Reviews_PagingAndTypeFilter_FetchAllKeepsFilterAndSort(string provider)
        {
            var service = Ratings(provider, BasicsTests.NewCache());

            // Newest first with 2 per page gives [5, 4], [3, 2], [1], so page 2 is [3, 2] and
            // there are 3 pages.
            var page2 = service.GetReviews("100", pageSize: 2, pageNumber: 2);
            Assert.Equal(new[] { 3, 2 }, Ids(page2));
            Assert.Equal((2, 2, 3), (page2.meta.page.number, page2.meta.page.size, page2.meta.page.total));

            // "Service" matches "service", so the filter ignores case. The service reviews are 4
            // and 2, and page 2 at size 1 is review 2.
            var service2 = service.GetReviews("100", "Service", pageSize: 1, pageNumber: 2);
            Assert.Equal(new[] { 2 }, Ids(service2));
            Assert.Equal(2, service2.meta.totalItems);

            // fetchAll ignores the page size and returns all three sales reviews, newest first.
            var allSales = service.GetReviews("100", "sales", fetchAll: true, pageSize: 2);
            Assert.Equal(new[] { 5, 3, 1 }, Ids(allSales));
            Assert.All(allSales.Reviews, r => Assert.Equal("sales", r.type));
        }

        [Theory]
        [InlineData("podium")]
        [InlineData("dominion")]
        public void Ratings_RefusedLoginOrErrorStatus_NoRatingNoReviews(string provider)
        {
            // Wrong password: both calls are expected to return null rather than throw.
            var service = Ratings(provider, BasicsTests.NewCache(), "sbagliata");

            Assert.Null(service.GetRating("100"));
            Assert.Null(service.GetReviews("100"));

            // Logged in, but the rating API answers with an error status and an error body.
            using var failing = new StubServer(app =>
            {
                // Both login endpoints succeed here, so the failure comes only from the rating
                // endpoints.
                app.MapPost(RatingsApiServer.PodiumAuthPath, () => Results.Json(new { user = new { id = 1, email = Email, token = "t" } }));
                app.MapPost(RatingsApiServer.DominionAuthPath, () => Results.Json(new { access_token = "t", refresh_token = "r", expires_in = 3600 }));
                // The rating endpoints answer 503 with an error JSON body.
                app.MapGet(RatingsApiServer.PodiumRatingsPath + "{id}", () => Results.Json(new { code = 503, message = "Service unavailable" }, statusCode: 503));
                app.MapGet(RatingsApiServer.DominionDealersPath + "{id}/ratings.json", () => Results.Json(new { code = 503, message = "Service unavailable" }, statusCode: 503));
            });
            // Shared by the failing and the working service.
            var cache = BasicsTests.NewCache();
            Assert.Null(Ratings(provider, cache, baseUrl: failing.BaseUrl).GetRating("100"));
            // The working server's answer comes through on the same cache, so the failed lookup
            // was not cached.
            Assert.Equal(5, Ratings(provider, cache).GetRating("100").totalCount);
        }

        // O2: PDF from an HTML string and from a URL.
        [Fact]
        public void Pdf_FromHtmlAndFromUrl()
        {
            using var site = new StubServer(app => app.MapGet("/scheda", () =>
                Results.Content("<html><head><title>x</title></head><body><h1>Ford Kuga</h1><p>Prezzo: 31.500 &euro;</p></body></html>", "text/html")));

            // With default settings the HTML fragment is converted directly.
            var fromHtml = Text(new SelectPdfService(NullLogger<IPdfService>.Instance).ConvertHtmlToPdfStream("<div>Ford <b>Puma</b></div>"));
            Assert.StartsWith("%PDF-", fromHtml);
            // The bold span is expected inside one text run with the plain text.
            Assert.Contains("(Ford Puma) Tj", fromHtml);

            var fromUrl = Text(new SelectPdfService(NullLogger<IPdfService>.Instance).ConvertFromUrlToPdfStream(site.BaseUrl + "/scheda"));
            Assert.Contains("(Ford Kuga) Tj", fromUrl);
            // The &euro; entity is written as byte 128, the euro sign in PDF's WinAnsi encoding,
            // which Latin-1 reads as U+0080.
            Assert.Contains("(Prezzo: 31.500 \u0080) Tj", fromUrl);
        }

        [Fact]
        public void Pdf_FooterTitleAndOrientation()
        {
            // Arguments: footer text, author, an empty string, title, print media, landscape and
            // page numbering on.
            var paged = Text(new SelectPdfService("Autosalone Test", "Zalrador", "", "Scheda veicolo", CssMediaType.Print, PageOrientation.Landscape, true, NullLogger<IPdfService>.Instance)
                .ConvertHtmlToPdfStream("<p>Ford Focus</p>"));
            Assert.Contains("/Title (Scheda veicolo) /Author (Zalrador)", paged);
            // With numbering on, the footer is "<text> - <page> / <total>".
            Assert.Contains("(Autosalone Test - 1 / 1) Tj", paged);
            // 842 × 595 points is A4 landscape.
            Assert.Contains("/MediaBox [0 0 842 595]", paged);

            var service = new SelectPdfService("Autosalone Test", "Zalrador", "", "Scheda veicolo", CssMediaType.Print, PageOrientation.Portrait, true, NullLogger<IPdfService>.Instance);
            service.ConvertHtmlToPdfStream("<p>Ford Focus</p>");
            // A second conversion on the same instance must still have exactly one footer.
            var again = Text(service.ConvertHtmlToPdfStream("<p>Ford Kuga</p>"));
            Assert.Contains("(Autosalone Test - 1 / 1) Tj", again);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(again, "Autosalone Test"));

            // With numbering off, the footer is the text alone, on an A4 portrait page.
            var unpaged = Text(new SelectPdfService("Autosalone Test", null, "", null, CssMediaType.Screen, PageOrientation.Portrait, false, NullLogger<IPdfService>.Instance)
                .ConvertHtmlToPdfStream("<p>Ford Focus</p>"));
            Assert.Contains("(Autosalone Test) Tj", unpaged);
            Assert.DoesNotContain("1 / 1", unpaged);
            Assert.Contains("/MediaBox [0 0 595 842]", unpaged);

            // The defaults give a page-number-only footer and the title "document".
            var defaults = Text(new SelectPdfService(NullLogger<IPdfService>.Instance).ConvertHtmlToPdfStream("<p>Ford Focus</p>"));
            Assert.Contains("(1 / 1) Tj", defaults);
            Assert.Contains("/Title (document)", defaults);
        }

        // O3: a cache-update notification stored, read back and deleted.
        [Fact]
        public void CacheUpdates_StoreReadDelete()
        {
            var service = new CacheUpdateServiceFactory(NullLoggerFactory.Instance).CreateService();

            // Storing reports true on success.
            Assert.True(service.StoreUpdateNotification(new List<CacheUpdateNotification>
            {
                new CacheUpdateNotification { Context = "offers", IDDealers = new List<string> { "1001" } },
            }));
            var read = Assert.Single(service.ReadAllUpdateNotifications());
            // The context is read back in upper case.
            Assert.Equal("OFFERS", read.Context);
            Assert.Equal(new[] { "1001" }, read.IDDealers);

            service.DeleteUpdateNotification(read.IDNotification);
            Assert.Empty(service.ReadAllUpdateNotifications());
        }

        [Fact]
        public void CacheUpdates_SeveralDealersReadBackSplit_DeleteRemovesOnlyThatOne()
        {
            // Stored through one service and read through another, so the rows have to come from
            // the database.
            new CacheUpdateServiceFactory(NullLoggerFactory.Instance).CreateService().StoreUpdateNotification(new List<CacheUpdateNotification>
            {
                new CacheUpdateNotification { Context = "news", IDDealers = new List<string> { "1001", "1002", "1003" } },
                new CacheUpdateNotification { Context = "Banners", IDDealers = new List<string> { "2001" } },
            });

            var service = new CacheUpdateServiceFactory(NullLoggerFactory.Instance).CreateService();
            var read = service.ReadAllUpdateNotifications();
            Assert.Equal(new[] { "NEWS", "BANNERS" }, read.Select(n => n.Context));
            Assert.Equal(new[] { "1001", "1002", "1003" }, read[0].IDDealers);
            Assert.Equal(new[] { "2001" }, read[1].IDDealers);

            service.DeleteUpdateNotification(read[0].IDNotification);
            // Deleting an ID that does not exist is expected to change nothing and not throw.
            service.DeleteUpdateNotification(read[0].IDNotification + 100);
            var left = Assert.Single(service.ReadAllUpdateNotifications());
            Assert.Equal(read[1].IDNotification, left.IDNotification);
        }
    }
}
