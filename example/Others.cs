/*
 * Runs three jobs in order, all through the shared cache and the tenant built here. First, both
 * ratings services read a rating and one page of sales reviews from a RatingsApiServer seeded with
 * three reviews. Next, a small HTML page is converted to PDF and written to the temp folder. Last,
 * cache-update notifications are stored, read back and deleted one by one. Both ratings services
 * must finish their calls inside the using block, because the server is disposed when the block
 * ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Stubs;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.PdfService;
using Zalrador.Core.Services.Ratings;

namespace Zalrador.Example
{
    public static partial class Program
    {
        // Ratings and reviews (Podium, Dominion), PDF, cache-update notifications.
        static partial void Others(ICacheHandler cache)
        {
            // IdFord matches the single key of the review table below, and every ratings call
            // passes tenant.IdFord.
            var tenant = new Tenant { ID = "1001", IdFord = "12345", Name = "Autosalone Esempio" };
            // Two of the three seeded reviews are typed sales and one service, so the sales query
            // below has more than one review to page through.
            var reviews = new Dictionary<string, List<ReviewInfoDTO>>
            {
                ["12345"] = new List<ReviewInfoDTO>
                {
                    new ReviewInfoDTO { id = 1, author = "Mario", body = "Ottimo acquisto", rating = 5, type = "sales", submittedAt = new DateTime(2024, 3, 1) },
                    new ReviewInfoDTO { id = 2, author = "Anna", body = "Tagliando veloce", rating = 4, type = "service", submittedAt = new DateTime(2024, 4, 2) },
                    new ReviewInfoDTO { id = 3, author = "Luca", body = "Consegna puntuale", rating = 4, type = "sales", submittedAt = new DateTime(2024, 5, 3) },
                },
            };
            // The credential values handed to the server are the same ones set in both services'
            // options below.
            using (var ratingsApi = RatingsApiServer.Start(reviews, "dealer@esempio.it", "segreta", "client", "secret"))
            {
                var podium = new PodiumRatingsService(Options.Create(new PodiumRatingsServiceOptions
                {
                    username = "dealer@esempio.it",
                    password = "segreta",
                    PodiumRatingAuthAPI = ratingsApi.BaseUrl + RatingsApiServer.PodiumAuthPath,
                    PodiumRatingAPI = ratingsApi.BaseUrl + RatingsApiServer.PodiumRatingsPath,
                }), cache, tenant, NullLogger<PodiumRatingsService>.Instance);
                // Unlike the Podium options, these also carry client_id and client_secret, and
                // they use the server's dealers path rather than a ratings path.
                var dominion = new DominionRatingsService(Options.Create(new DominionRatingsServiceOptions
                {
                    username = "dealer@esempio.it",
                    password = "segreta",
                    client_id = "client",
                    client_secret = "secret",
                    DominionRatingAuthAPI = ratingsApi.BaseUrl + RatingsApiServer.DominionAuthPath,
                    DominionRatingAPI = ratingsApi.BaseUrl + RatingsApiServer.DominionDealersPath,
                }), cache, tenant, NullLogger<DominionRatingsService>.Instance);

                // Both services are used only through IRatingsService, so one loop body serves the
                // two of them.
                foreach (IRatingsService ratings in new IRatingsService[] { podium, dominion })
                {
                    // The cache entry is removed after each GetRating, so the next provider's
                    // GetRating starts with no RATINGS_ entry for this id.
                    var rating = ratings.GetRating(tenant.IdFord);
                    Console.WriteLine($"{ratings.GetType().Name} rating: {rating.totalRating} on {rating.totalCount} (sales {rating.sales.rating}, service {rating.service.rating})");
                    cache.Remove("RATINGS_" + tenant.IdFord); // both providers cache under RATINGS_{id}: a site uses one of them
                    // With pageSize 1, Reviews[0] is the only review on page 1, and it needs at
                    // least one sales review to come back.
                    var page = ratings.GetReviews(tenant.IdFord, "sales", pageSize: 1);
                    Console.WriteLine($"{ratings.GetType().Name} sales reviews: {page.meta.totalItems}, page 1: {page.Reviews[0].author} \"{page.Reviews[0].body}\"");
                }
            }

            // Renders the page with print CSS media and in portrait orientation.
            var pdfService = new SelectPdfService("Autosalone Esempio", "Zalrador", "", "Scheda veicolo", CssMediaType.Print, PageOrientation.Portrait, true, NullLogger<IPdfService>.Instance);
            byte[] pdf = pdfService.ConvertHtmlToPdfStream("<html><body><h1>Ford Puma</h1><p>Km 0, 23.900 &euro;</p></body></html>");
            // The file name is fixed, so each run overwrites the PDF of the previous run.
            string pdfFile = Path.Combine(Path.GetTempPath(), "zalrador-example.pdf");
            File.WriteAllBytes(pdfFile, pdf);
            Console.WriteLine($"pdf: {pdf.Length} bytes written to {pdfFile}");

            // An existing ZALRADOR_DB value is kept. Otherwise DataConnection would fall back to
            // zalrador.db in the working folder, so this points it at a file in the temp folder
            // before the cache-update service is created.
            if (Environment.GetEnvironmentVariable(DataConnection.SETTING) == null)
            {
                Environment.SetEnvironmentVariable(DataConnection.SETTING, "Data Source=" + Path.Combine(Path.GetTempPath(), "zalrador-example.db"));
            }
            var cacheUpdates = new CacheUpdateServiceFactory(NullLoggerFactory.Instance).CreateService();
            // Dealer 1001 appears in both notifications, and dealer 1002 only in the offers one.
            cacheUpdates.StoreUpdateNotification(new List<CacheUpdateNotification>
            {
                new CacheUpdateNotification { Context = "offers", IDDealers = new List<string> { "1001", "1002" } },
                new CacheUpdateNotification { Context = "news", IDDealers = new List<string> { "1001" } },
            });
            foreach (var notification in cacheUpdates.ReadAllUpdateNotifications())
            {
                Console.WriteLine($"cache update: {notification}");
                // Deleting by IDNotification while looping is fine, because the loop walks the
                // list returned by the earlier read, not a live query.
                cacheUpdates.DeleteUpdateNotification(notification.IDNotification);
            }
            // A fresh read after the loop shows what the deletions left behind.
            Console.WriteLine($"cache updates left: {cacheUpdates.ReadAllUpdateNotifications().Count}");
        }
    }
}
