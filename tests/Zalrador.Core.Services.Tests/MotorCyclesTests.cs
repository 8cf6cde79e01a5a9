/*
 * Integration tests for the motorcycle services, run against a SQLite file database and stub HTTP
 * content servers. Each test instance makes its own temp folder and sets DataConnection.SETTING to
 * a connection string for a database file in it, before any context factory is used. Bike and
 * SeedStock build a fixed stock for dealer 7001, and NewMotorCycleService builds a service over
 * fresh contexts. Content writes JSON files that ContentApiServer serves, and ContentOptions
 * points each content URL at that server. Dispose clears the setting, releases pooled SQLite
 * connections and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Stubs;
using Xunit;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Images;
using Zalrador.Core.Services.Models;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Offers;
using Zalrador.Core.Services.Sitemaps;
using Zalrador.Core.Services.Tristar;
using Zalrador.Core.Services.Utils;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Core.Services.Tests
{
    public class MotorCyclesTests : IDisposable
    {
        /// <summary>
        /// Used as the tenant ID, as every seeded bike's DealerID and in the offersdealer path;
        /// rows seeded with DEALER + 1 are expected to stay out of results.
        /// </summary>
        private const int DEALER = 7001;
        /// <summary>
        /// Static, so these keys are fixed for the whole run; they act both as office keys in
        /// ubicazione and as node_key values in the content JSON.
        /// </summary>
        private static readonly Guid OfficeUdine = Guid.NewGuid(), OfficePordenone = Guid.NewGuid(), KeySpeed = Guid.NewGuid(), KeyTiger = Guid.NewGuid();
        /// <summary>
        /// IdFord is the suffix the content stubs serve under (site/T7001, pages/T7001,
        /// offers/T7001).
        /// </summary>
        private readonly Tenant _tenant = new Tenant { ID = DEALER.ToString(), IdFord = "T7001", Name = "Moto Test" };
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own folder and
        /// database file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "zalrador-moto-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One cache per test, shared by every service that test builds.
        /// </summary>
        private readonly ICacheHandler _cache = BasicsTests.NewCache();

        public MotorCyclesTests()
        {
            // The folder must exist before anything opens the database file inside it.
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable(DataConnection.SETTING, "Data Source=" + Path.Combine(_folder, "test.db"));
        }

        public void Dispose()
        {
            // Cleared first so that no later context picks up a path about to be deleted.
            Environment.SetEnvironmentVariable(DataConnection.SETTING, null);
            // Pooled SQLite connections can keep the file open, which would make the directory
            // delete fail.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        // A bike of the test dealer; the stock of Seed() is ordered by InsertionDate (day = uid % 100).
        private static MotorCycle Bike(long uid, string model, string body, decimal price, Certification cert, string license = "A", int usage = 13, Guid? office = null, string type = "M") => new MotorCycle
        {
            UID = uid, DealerID = DEALER, CodConc = "C7001", ubicazione = office?.ToString(), Brand = "Triumph", Model = model, Version = "base",
            VehicleType = type, BodyStyle = body, Fuel = "benzina", Transmission = "manuale", LicenseCode = license, License = "patente " + license,
            UsageTypeCode = usage, Km = (int)uid % 100 * 1000, SalePrice = price, enumCert = cert, RegistrationDate = usage == 26 ? null : new DateTime(2022, 1, 1),
            InsertionDate = new DateTime(2026, 1, (int)(uid % 100))
        };

        /// <summary>
        /// Each call opens its own context and saves before disposing it, so contexts created later
        /// see the rows.
        /// </summary>
        private static void Seed(params MotorCycle[] bikes)
        {
            using var db = new MotorCyclesDbContextFactory().CreateDbContext(null);
            db.MotorCycles.AddRange(bikes);
            db.SaveChanges();
        }

        private static void SeedStock()
        {
            // Prices 11900, 13500, 7900, 12900 and 9800; bikes 1 and 3 are Approved, 2
            // ReGeneration, 4 and 5 Triumph. Only 3 needs an A2 license, 5 has no license and no
            // office, and 4 has usage 26 and so no registration date. Km is uid × 1000 and the
            // insertion day is the uid, so km order and insertion order both follow the UID.
            Seed(Bike(1, "Speed Twin", "naked", 11900, Certification.Approved, office: OfficeUdine),
                Bike(2, "Tiger 900", "enduro", 13500, Certification.ReGeneration, office: OfficePordenone),
                Bike(3, "Trident", "naked", 7900, Certification.Approved, "A2", office: OfficeUdine),
                Bike(4, "Street Triple", "naked", 12900, Certification.Triumph, usage: 26, office: OfficeUdine),
                Bike(5, "Bonneville", "naked", 9800, Certification.Triumph, license: null));
        }

        private MotorCycleService NewMotorCycleService()
        {
            // Each call opens new contexts on the test database, so it sees everything seeded
            // before the call.
            return new MotorCycleService(_cache, new MotorCyclesProvider(new MotorCyclesDbContextFactory().CreateDbContext(null)),
                new MotorCyclesImagesProvider(Options.Create(new DataProvidersOptions()), new MotorCycleImagesDbContextFactory().CreateDbContext(null)),
                _tenant, new HostingEnvironmentService("Development"));
        }

        /// <summary>
        /// Joins in enumeration order, so an assertion on this string checks the order as well as
        /// the members.
        /// </summary>
        private static string Uids(IEnumerable<MotorCycle> bikes) => string.Join(",", bikes.Select(b => b.UID));

        /// <summary>
        /// A path such as "offersdealer/7001" becomes content/offersdealer/7001.json, which is why
        /// the subfolder is created. The caller owns the returned server and disposes it.
        /// </summary>
        private StubServer Content(params (string path, string json)[] files)
        {
            foreach (var (path, json) in files)
            {
                string file = Path.Combine(_folder, "content", path + ".json");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, json);
            }
            return ContentApiServer.Start(Path.Combine(_folder, "content"));
        }

        /// <summary>
        /// The site, pages, offers and offersdealer URLs end in a slash because an ID is appended
        /// to them. The models and dealers URLs are used as they are.
        /// </summary>
        private static IOptions<DataProvidersOptions> ContentOptions(StubServer api) => Options.Create(new DataProvidersOptions
        {
            MotorCycleExternalSite = api.BaseUrl + "/site/",
            MotorCycleExternalSitePages = api.BaseUrl + "/pages/",
            MotorCycleModelsAPI = api.BaseUrl + "/models",
            MotorCycleOffersAPI = api.BaseUrl + "/offers/",
            MotorCycleOffersDealerAPI = api.BaseUrl + "/offersdealer/",
            MotorCycleDealerLocationAPI = api.BaseUrl + "/dealers"
        });

        /// <summary>
        /// Two models: node 1 (Speed Twin) with the versions given, and node 2 (Tiger 900) whose
        /// only version costs 15500 but has an empty financing list.
        /// </summary>
        private static string Models(string speedVersions) =>
            "{\"Modelli\":[{\"node_id\":1,\"node_key\":\"" + KeySpeed + "\",\"node_url\":\"speed-twin\",\"versioni\":[" + speedVersions + "]}," +
            "{\"node_id\":2,\"node_key\":\"" + KeyTiger + "\",\"node_url\":\"tiger-900\",\"versioni\":[{\"mvPrice\":\"15500\",\"collegamentoFinanziamento\":[]}]}]}";

        // ---- one test per job ----

        [Fact]
        public void M1_MotorCycleService_StockFromTheDatabase_WithDefaultsImagesAndAccessories()
        {
            SeedStock();
            // Neither row is expected in the stock: bike 9 has no model, and UID 10 belongs to
            // another dealer.
            Seed(Bike(9, null, "naked", 1, Certification.Approved), new MotorCycle { UID = 10, DealerID = DEALER + 1, Brand = "Ducati", Model = "Monster", Version = "+" });
            using (var db = new MotorCyclesDbContextFactory().CreateDbContext(null))
            {
                // Type S is read back as a standard accessory and F as a free one. O is optional
                // but belongs to bike 2, so bike 1's optional list is expected to be empty.
                db.MotorCycleAccessories.AddRange(new MotorCycleAccessory { UIDVehicle = 1, Type = "S", Description = "ABS" },
                    new MotorCycleAccessory { UIDVehicle = 1, Type = "F", Description = "Bauletto" }, new MotorCycleAccessory { UIDVehicle = 2, Type = "O", Description = "Borse" });
                db.SaveChanges();
            }
            using (var images = new MotorCycleImagesDbContextFactory().CreateDbContext(null))
            {
                // A single image link for bike 1, expected back as ImagesCount 1 and HasPhoto
                // true.
                images.MotorCycleImageLinks.Add(new MotorCycleImageLink { UIDVehicle = 1, ImageOrder = 0 });
                images.SaveChanges();
            }
            var service = NewMotorCycleService();

            var stock = service.GetAllVehicles();
            Assert.Equal("1,2,3,4,5", Uids(stock.OrderBy(b => b.UID)));
            var bike = service.GetVehicle(1);
            // Bike 1 has usage 13, which is expected to read as "usata".
            Assert.Equal(("usata", 1, true), (bike.MacroUsageCode, bike.ImagesCount, bike.HasPhoto));
            Assert.Equal(new[] { "ABS" }, bike.StandardAccessories);
            Assert.Equal(new[] { "Bauletto" }, bike.FreeAccessories);
            Assert.Empty(bike.OptionalAccessories);
            var street = service.GetVehicle(4);
            // Bike 4 was seeded with usage 26 and no registration date. It is expected as "nuova",
            // with a 2022 registration date filled in.
            Assert.Equal(("nuova", 2022), (street.MacroUsageCode, street.RegistrationDate.Value.Year));
            // The map is keyed by the model with its space removed and lowercased ("Street Triple"
            // → "streettriple"), and its parent is the brand.
            Assert.Equal("Triumph", service.GetPathSegmentsMap()["streettriple"].Parent);
            Assert.Equal("Usate Triumph Approved Da Euro 8.000", service.FiltersParametersToString(new FiltersDTO { usedvehicles = true, certificationcode = 1, minprice = 8000 }));
            var query = new NameValueCollection { { "brand", "triumph" }, { "model", "tiger" } };
            // With a key given, only that parameter's value ends up in the text.
            Assert.Equal(("triumph tiger", "tiger"), (service.QueryStringParametersToString(query), service.QueryStringParametersToString(query, "model")));
            Assert.Equal("1", Uids(service.GetSampleVehicles()));
            // Asking for 5 random bikes out of 5 must return the whole stock every time, whatever
            // order it comes in.
            for (int i = 0; i < 5; i++)
                Assert.Equal("1,2,3,4,5", Uids(service.GetRandomVehicles(5).OrderBy(b => b.UID)));
        }

        [Fact]
        public void M2_MotorCycleImages_InfoCountBytesAndUrl()
        {
            // Three orders for vehicle 5, each stored in size 1 (jpeg) and size 4 (webp). The
            // second byte of ImageData is the order, so the returned bytes show which row was
            // read. The asserts below read size 1 as Large and size 4 as XSmall.
            using (var db = new MotorCycleImagesDbContextFactory().CreateDbContext(null))
            {
                for (int order = 0; order < 3; order++)
                {
                    var link = new MotorCycleImageLink { UIDVehicle = 5, ImageOrder = order };
                    db.MotorCycleImages.Add(new MotorCycleImage { IDImage = Guid.NewGuid(), ImageLink = link, ImageSizeVersion = 1, MimeType = "image/jpeg", LastUpdate = new DateTime(2026, 1, 1), ImageData = new byte[] { 1, (byte)order } });
                    db.MotorCycleImages.Add(new MotorCycleImage { IDImage = Guid.NewGuid(), ImageLink = link, ImageSizeVersion = 4, MimeType = "image/webp", LastUpdate = new DateTime(2026, 1, 1), ImageData = new byte[] { 4, (byte)order } });
                }
                db.SaveChanges();
            }
            var options = Options.Create(new DataProvidersOptions());
            var images = new MotorCycleImageService(new MotorCyclesImagesProvider(options, new MotorCycleImagesDbContextFactory().CreateDbContext(null)), Options.Create(new ImageServiceOptions()));

            Assert.Equal(3, images.VehicleImagesCount(5));
            // A vehicle with no links counts 0 rather than failing.
            Assert.Equal(0, images.VehicleImagesCount(6));
            var info = images.VehicleImageInfo(5, 2, ImageSizeVersions.XSmall);
            Assert.Equal((5L, 2, "image/webp"), (info.IDVehicle, info.ImageOrder, info.MimeType));
            // There is no order 3, so no info is returned.
            Assert.Null(images.VehicleImageInfo(5, 3, ImageSizeVersions.Large));
            // Large gives "1024x768" from the default ImageServiceOptions, while Medium is
            // expected to give an empty string.
            Assert.Equal(("1024x768", ""), (images.VehicleImageSizeAsString(5, 1, ImageSizeVersions.Large), images.VehicleImageSizeAsString(5, 1, ImageSizeVersions.Medium)));
            // Order 2 in Large resolves to the jpeg row, so its bytes are {1, 2}.
            Assert.Equal(new byte[] { 1, 2 }, images.VehicleImage(5, 2, ImageSizeVersions.Large));
            using var db2 = new MotorCycleImagesDbContextFactory().CreateDbContext(null);
            // Gets the link's primary key so the overload that takes a link ID can be tested.
            long linkId = db2.MotorCycleImageLinks.Single(l => l.UIDVehicle == 5 && l.ImageOrder == 1).ID;
            Assert.Equal(new byte[] { 4, 1 }, images.VehicleImage(linkId, ImageSizeVersions.XSmall));
            // No Original size was stored, so null is expected.
            Assert.Null(images.VehicleImage(5, 0, ImageSizeVersions.Original));

            // VehicleUrlImage resolves its options through this static provider, so it must be set
            // before the URL asserts.
            MotorCycleExtensions.Instance = new ServiceCollection().AddOptions().AddSingleton(options).BuildServiceProvider();
            // The expected format is images/motorcycles/{uid}/{order}/{size lowercased}.
            Assert.Equal("images/motorcycles/5/2/large", new MotorCycle { UID = 5 }.VehicleUrlImage(2, ImageSizeVersions.Large));
            // The main image is expected to be order 0.
            Assert.Equal("images/motorcycles/5/0/small", images.VehicleUrlMainImage(5, ImageSizeVersions.Small));
        }

        [Fact]
        public void M3_Pagination_LinksForAPath()
        {
            // With 13 items and 5 per page, ceil(13 / 5) gives 3 pages, and page 2 is current.
            var pager = new PaginationService().GenerateWindowedPaginationLinks("https://www.moto.it/usate", new NameValueCollection { { "brand", "triumph" } }, 13, 2, 5, 10);

            Assert.Equal((3, 2), (pager.TotalPages, pager.CurrentItemIndex));
            Assert.Equal(new[] { 1, 1, 2, 3, 3 }, pager.PagerItems.Where(i => i.IsVisible).Select(i => i.ItemIndex));
            // The existing query is kept, and page is added after it.
            Assert.Equal("brand=triumph&page=2", new Uri(pager.PagerItems[3].LinkedUrl).Query.TrimStart('?'));
            // The second query parameter of the previous and next links is the page, one on either
            // side of the current one.
            Assert.Equal(("page=1", "page=3"), (new Uri(pager.prevPage).Query.Split('&')[1], new Uri(pager.nextPage).Query.Split('&')[1]));

            // the same links from a URL helper and a named route
            var services = new ServiceCollection().AddLogging().AddRouting().BuildServiceProvider();
            // A named route "stock" on "moto/usate", so the URL helper can generate links by route
            // name.
            var routes = new RouteCollection();
            routes.Add(new Route(new RouteHandler(c => Task.CompletedTask), "stock", "moto/usate", null, null, null, services.GetRequiredService<IInlineConstraintResolver>()));
            var routeData = new RouteData();
            routeData.Routers.Add(routes);
            // The route collection sits in the route data's routers, which is where UrlHelper
            // looks for routes when generating URLs.
            var urls = new UrlHelper(new ActionContext(new DefaultHttpContext { RequestServices = services }, routeData, new ActionDescriptor()));
            var routed = new PaginationService().GenerateWindowedPaginationLinks(urls, "stock", new NameValueCollection { { "brand", "Triumph" }, { "maxprice", "9000" } }, 13, 2, 5, 10);
            // Expected: the brand lowercased, vehicletype=auto added after it, maxprice kept, and
            // page last.
            Assert.Equal("/moto/usate?brand=triumph&vehicletype=auto&maxprice=9000&page=2", routed.PagerItems[3].LinkedUrl);
            Assert.Equal(("/moto/usate?brand=triumph&vehicletype=auto&maxprice=9000&page=1", 3), (routed.prevPage, routed.TotalPages));
        }

        [Fact]
        public void M4_Infocar_FamiliesFromTheDatabase_CachedAnHour()
        {
            using (var db = new InfocarDbContextFactory().CreateDbContext(null))
            {
                db.InfocarFamilies.AddRange(new InfocarFamilies { Brand = "Triumph", Family = "Tiger" }, new InfocarFamilies { Brand = "Ducati", Family = "Monster" });
                db.SaveChanges();
            }
            // Backed by a MemoryCache, so the first GetAllFamilies result is reused.
            var service = new InfocarDataService(new MemoryCache(new MemoryCacheOptions()), new InfocarDataProvider(new InfocarDbContextFactory().CreateDbContext(null)));

            // Expected sorted by brand, then family.
            Assert.Equal(new[] { "Ducati Monster", "Triumph Tiger" }, service.GetAllFamilies().Select(f => f.Brand + " " + f.Family));
            using (var db = new InfocarDbContextFactory().CreateDbContext(null))
            {
                db.InfocarFamilies.Add(new InfocarFamilies { Brand = "BMW", Family = "GS" });
                db.SaveChanges();
            }
            // The row added after the first call is not seen, which shows the list was served from
            // the cache.
            Assert.Equal(2, service.GetAllFamilies().Count);
        }

        [Fact]
        public void M5_Sitemaps_TheTenantsUrls()
        {
            using (var db = new SitemapsDbContextFactory().CreateDbContext(null))
            {
                db.SitemapUrls.AddRange(new SitemapUrl { DealerID = DEALER, Loc = "https://www.moto.it/usate" }, new SitemapUrl { DealerID = DEALER, Loc = "https://www.moto.it/" },
                    new SitemapUrl { DealerID = DEALER + 1, Loc = "https://www.altro.it/" });
                db.SaveChanges();
            }
            // Only the tenant's URLs are expected, so dealer 7002's row is left out.
            var sitemap = new SitemapsService(new SitemapsProvider(new SitemapsDbContextFactory().CreateDbContext(null)), _tenant, NullLogger<SitemapsService>.Instance).GetSitemap();

            Assert.Equal(DEALER, sitemap.DealerID);
            Assert.Equal(new[] { "https://www.moto.it/", "https://www.moto.it/usate" }, sitemap.Urls.Select(u => u.Loc));
        }

        [Fact]
        public void T9_MotorCycleModelService_DetailAndLinkedPromos_ExpiredLeftOut()
        {
            // Builds one promo whose node_url is "p" + id and whose sort order is its id, with the
            // given end date and linked model key.
            string Promo(int id, string end, Guid model) => "{\"node_id\":" + id + ",\"node_url\":\"p" + id + "\",\"node_sortOrder\":" + id + ",\"promoCategory\":\"c\",\"inHome\":true,\"promoEndDate\":\"" + end + "\",\"promoModel\":\"" + model + "\"}";
            // General offers hold p1 (ending in the future) and p2 (already expired), both for
            // Speed Twin. The dealer's offers hold p3 for Speed Twin and p4 for Tiger.
            using var api = Content(("models", Models("{\"mvPrice\":\"0\",\"collegamentoFinanziamento\":[]}")),
                ("offers", "{\"promozioni\":[" + Promo(1, "2099-01-01T00:00:00", KeySpeed) + "," + Promo(2, "2020-01-01T00:00:00", KeySpeed) + "]}"),
                ("offersdealer/" + DEALER, "{\"promozioni\":[" + Promo(3, "2099-01-01T00:00:00", KeySpeed) + "," + Promo(4, "2099-01-01T00:00:00", KeyTiger) + "]}"));
            var options = ContentOptions(api);
            var offers = new MotorCycleOfferService(options, _cache, _tenant, NullLogger<MotorCycleOfferService>.Instance);
            var models = new MotorCycleModelService(options, _cache, offers, NewMotorCycleService(), _tenant, NullLogger<MotorCycleModelService>.Instance);

            // Both models are returned here, even though Speed Twin's only version has price 0 and
            // no financing.
            Assert.Equal(2, models.GetModels().Modelli.Count);
            Assert.Equal(KeyTiger, models.GetVehicleModelDetail(2).node_key);
            Assert.Null(models.GetVehicleModelDetail(3));
            // Model 1 gets promos from both the general and the dealer lists, and expired p2 is
            // left out.
            Assert.Equal(new[] { "p1", "p3" }, models.GetLinkedPromos(1).Select(p => p.node_url));
            // No model has node 3, so the list is empty.
            Assert.Empty(models.GetLinkedPromos(3));
            Assert.Equal(new[] { "p4" }, models.GetLinkedPromos(KeyTiger).Select(p => p.node_url));
            Assert.True(models.IsModelNameValid("Tiger 900"));
            Assert.False(models.IsModelNameValid("Rocket 3"));
        }

        [Fact]
        public void T10_Tristar_CompanyPagesModelsPromosDealers()
        {
            // The site, pages and offers files are served under the tenant's IdFord. The offers
            // file holds three empty objects, so the promo count is 3.
            using var api = Content(("site/T7001", "{\"nome\":\"Tristar\"}"), ("pages/T7001", "[{\"node_url\":\"chi-siamo\"},{\"node_url\":\"officina\"}]"),
                ("models", Models("{\"mvPrice\":\"12000\",\"collegamentoFinanziamento\":[\"f\"]}")), ("offers/T7001", "[{},{},{}]"),
                ("dealers", "[{\"Dealer\":{\"CodConc\":\"C7001\"},\"Sedi\":[{\"node_key\":\"" + OfficeUdine + "\",\"officeLatitude\":\"46.06\",\"officeLongitude\":\"13.23\"}]}]"));
            var tristar = new TristarService(ContentOptions(api), _cache, NullLogger<TristarService>.Instance, _tenant);

            Assert.NotNull(tristar.GetCompany());
            Assert.Equal(new[] { "chi-siamo", "officina" }, tristar.GetPages().Select(p => p.node_url));
            Assert.Equal("officina", tristar.GetEditorialPage("officina").node_url);
            // Lookup by node_url is expected to be case-sensitive.
            Assert.Null(tristar.GetEditorialPage("Officina"));
            // Kept because its version has both a price (12000) and financing.
            Assert.Equal("speed-twin", tristar.GetVehicleModelDetail(1).node_url);
            Assert.Equal(3, tristar.GetPromos().Count);
            Assert.Equal("C7001", tristar.GetDealers().Single().Dealer.CodConc);
        }

        // ---- rules ----

        [Fact]
        public void Filters_CertificationLicensePriceAndUsage()
        {
            SeedStock();
            var service = NewMotorCycleService();

            // "a2" matches bike 3's "A2", so the match ignores case.
            Assert.Equal("3", Uids(service.GetStockFilteredDTO(new FiltersDTO { license = "a2" })));
            Assert.Equal("1,3", Uids(service.GetStockFilteredDTO(new FiltersDTO { certificationcode = (int)Certification.Approved, orderby = "priceup" }).OrderBy(b => b.UID)));
            Assert.Equal("4,5", Uids(service.GetStockFilteredDTO(new FiltersDTO { certificationcode = (int)Certification.Triumph }).OrderBy(b => b.UID)));
            // The range is inclusive at both ends: 9800 (bike 5) and 11900 (bike 1) match, while
            // 7900 and 12900 fall outside. Sorted by price up, that gives 5,1.
            Assert.Equal("5,1", Uids(service.GetStockFilteredDTO(new FiltersDTO { minprice = 9800, maxprice = 11900, orderby = "priceup" })));
            // Only bike 4 (usage 26) counts as new.
            Assert.Equal("4", Uids(service.GetStockFilteredDTO(new FiltersDTO { newvehicles = true })));
            // "Enduro" matches "enduro"; bike 2 is the only enduro, and it is used.
            Assert.Equal("2", Uids(service.GetStockFilteredDTO(new FiltersDTO { bodystyle = "Enduro", usedvehicles = true })));
        }

        [Fact]
        public void Orders_CertificationForUsedByDefault_ElseLatest_AndThePriceAndKmOrders()
        {
            SeedStock();
            var service = NewMotorCycleService();

            // used bikes: Triumph, then ReGeneration, then Approved, each by the latest insertion
            Assert.Equal("5,2,3,1", Uids(service.GetStockFilteredDTO(new FiltersDTO { usedvehicles = true })));
            // With no certification filter, the latest insertion comes first; insertion day = uid
            // gives 5,4,3,2,1.
            Assert.Equal("5,4,3,2,1", Uids(service.GetStockFilteredDTO(new FiltersDTO())));
            Assert.Equal("5,4,3,2,1", Uids(service.GetStockFilteredDTO(null)));
            // The order key ignores case: 13500, 12900, 11900, 9800, 7900 gives 2,4,1,5,3.
            Assert.Equal("2,4,1,5,3", Uids(service.GetStockFilteredDTO(new FiltersDTO { orderby = "PriceDown" })));
            // An unknown order falls back to price ascending: 7900, 9800, 11900, 12900, 13500
            // gives 3,5,1,4,2.
            Assert.Equal("3,5,1,4,2", Uids(service.GetStockFilteredDTO(new FiltersDTO { orderby = "unknown" })));
            // Km is uid × 1000, so km ascending matches UID order.
            Assert.Equal("1,2,3,4,5", Uids(service.GetStockFilteredDTO(new FiltersDTO { orderby = "kmup" })));
            // Only the UIDs asked for are returned, in the given order key.
            Assert.Equal("5,4,3", Uids(service.GetFavourites(new long[] { 3, 4, 5 }, "kmdown")));
        }

        [Fact]
        public void Summary_FacetCountsOrderedAndTotals()
        {
            SeedStock();
            var service = NewMotorCycleService();
            var filters = new FiltersDTO { usedvehicles = true, certificationcode = (int)Certification.Approved };
            // The filtered stock is bikes 1 and 3, the used Approved ones.
            var summary = service.GetStockSummary(service.GetStockFilteredDTO(filters), filters);

            // each facet counts the stock filtered by every other criterion
            Assert.Equal(new[] { "Approved 2", "Regeneration 1", "Triumph 1" }, summary.CertificationSummary.Select(s => s.Name + " " + s.Count));
            Assert.Equal(new[] { "Naked 2" }, summary.BodyStylesSummary.Select(s => s.Name + " " + s.Count));
            // Within bikes 1 and 3: license A for bike 1 and A2 for bike 3.
            Assert.Equal(new[] { "A 1", "A2 1" }, summary.LicenseSummary.Select(s => s.Code + " " + s.Count));
            // The whole stock has 5 bikes, 1 new (bike 4) and 4 used; 2 pass the filter.
            Assert.Equal((5, 1, 4, 2), (summary.AllstockCount, summary.AllstockNewCount, summary.AllstockUsedCount, summary.FilteredstockCount));
            // Max price buckets count prices at or below the bound: 7900 ≤ 10000 gives 1, and both
            // 7900 and 11900 ≤ 20000 give 2.
            Assert.Equal(new[] { "10000 1", "20000 2" }, summary.MaxPriceSummary.Select(s => s.Code + " " + s.Count));
            // Min price buckets count prices at or above the bound: both are ≥ 0, and only 11900
            // is ≥ 10000.
            Assert.Equal(new[] { "0 2", "10000 1" }, summary.MinPriceSummary.Select(s => s.Code + " " + s.Count));
            // With no orderby given, "lastupdatedown" is reported as the selected order.
            Assert.Equal((1, true, "lastupdatedown"), (summary.LastSelectedCertification, summary.IsUsedTypeSelected, summary.LastSelectedOrderBy));

            var byLicense = service.GetStockSummary(service.GetStockFilteredDTO(new FiltersDTO { license = "A" }), new FiltersDTO { license = "A" });
            // License A covers bikes 1, 2 and 4: one enduro and two naked.
            Assert.Equal(new[] { "Enduro 1", "Naked 2" }, byLicense.BodyStylesSummary.Select(s => s.Name + " " + s.Count).OrderBy(n => n));

            // In slider mode only the end buckets 0 and 20000 are expected. With no maxprice set,
            // the selected max is expected to report 20000.
            var slider = service.GetStockSummary(service.GetAllVehicles(), new FiltersDTO { minprice = 9000 }, slider: true);
            Assert.Equal(new[] { "0", "20000" }, slider.MaxPriceSummary.Select(s => s.Code));
            Assert.Equal((20000d, 9000d), (slider.LastSelectedMaxPrice, slider.LastSelectedMinPrice));

            // without filters: the whole stock
            var all = service.GetStockSummary(service.GetAllVehicles());
            Assert.Equal((5, 1, 4, 5), (all.AllstockCount, all.AllstockNewCount, all.AllstockUsedCount, all.FilteredstockCount));
            Assert.Equal(new[] { "Triumph 5" }, all.BrandsSummary.Select(s => s.Name + " " + s.Count));
            // Bikes 1, 3, 4 and 5 are naked, and bike 2 is the enduro.
            Assert.Equal(new[] { "Enduro 1", "Naked 4" }, all.BodyStylesSummary.Select(s => s.Name + " " + s.Count).OrderBy(n => n));
        }

        [Fact]
        public void SameBikes_NearPriceFirst_ThenTheAskedFallbacks()
        {
            SeedStock();
            // Adds a naked bike at 30000 and a cruiser at 12000, both Approved.
            Seed(Bike(6, "Thruxton", "naked", 30000, Certification.Approved), Bike(7, "Rocket", "cruiser", 12000, Certification.Approved));
            var service = NewMotorCycleService();

            // Bike 1 costs 11900; by default only bikes 4 (12900) and 5 (9800) are expected.
            Assert.Equal("4,5", Uids(service.GetSameVehicles(1)));
            // The near-price option is expected to add bikes 2 (13500) and 7 (12000) after the
            // first two.
            Assert.Equal("4,5,2,7", Uids(service.GetSameVehicles(1, onlyNearPrive: true)));
            // The same-body option fills up to 3 with naked bike 3; naked bike 6 at 30000 does not
            // appear.
            Assert.Equal("4,5,3", Uids(service.GetSameVehicles(1, max: 3, SameBody: true)));
            Assert.Equal("4", Uids(service.GetSameVehicles(1, onlyMacroUsageCode: "nuova")));
            // The random fill is expected to return every other bike: 7 seeded minus bike 1
            // itself.
            Assert.Equal(6, service.GetSameVehicles(1, randomVehicle: true).Count);
            // An unknown UID gives an empty list rather than an error.
            Assert.Empty(service.GetSameVehicles(99));
        }

        [Fact]
        public void Pagination_FirstMiddleLastPage_PageSizeAndBlocks()
        {
            var pagination = new PaginationService();
            // Lists the visible items' indexes, with the current one marked by "*".
            string Visible(PagerDTO p) => string.Join(" ", p.PagerItems.Where(i => i.IsVisible).Select(i => (i.IsCurrentItem ? "*" : "") + i.ItemIndex));

            // With 100 items at 10 per page there are 10 pages, and the window size is 5.
            var first = pagination.GenerateWindowedPaginationLinks("https://www.moto.it/usate", new NameValueCollection(), 100, 1, 10, 5);
            Assert.Equal((10, "1 *1 2 3 4 5 6 10"), (first.TotalPages, Visible(first)));
            // On page 1 the second item is expected to be disabled.
            Assert.False(first.PagerItems[1].IsEnabled);
            Assert.False(first.IsCurrentItemWindowed);

            var middle = pagination.GenerateWindowedPaginationLinks("https://www.moto.it/usate", new NameValueCollection(), 100, 6, 10, 5);
            // Around page 6 the window runs from 3 to 9, with links to the first and last pages
            // outside it.
            Assert.Equal("1 3 4 5 *6 7 8 9 10", Visible(middle));
            Assert.True(middle.IsCurrentItemWindowed);
            // With an empty query collection, the links carry only the page parameter.
            Assert.Equal(("page=5", "page=7"), (new Uri(middle.prevPage).Query.TrimStart('?'), new Uri(middle.nextPage).Query.TrimStart('?')));

            // With 101 items, ceil(101 / 10) gives 11 pages.
            var last = pagination.GenerateWindowedPaginationLinks("https://www.moto.it/usate", new NameValueCollection(), 101, 11, 10, 5);
            Assert.Equal((11, "1 6 7 8 9 10 *11 11"), (last.TotalPages, Visible(last)));
            // On the last page the next link still points at page 11, but the next item is
            // disabled.
            Assert.EndsWith("page=11", last.nextPage);
            Assert.False(last.PagerItems.Single(i => i.IsNextItem).IsEnabled);
            // Zero items produce no pager items at all.
            Assert.Empty(pagination.GenerateWindowedPaginationLinks("https://www.moto.it/usate", new NameValueCollection(), 0, 1).PagerItems);

            // the block follows the page size of the last links
            var list = Enumerable.Range(1, 23).ToList();
            // This call sets a page size of 6, and GetPaginationBlock reuses it.
            pagination.GenerateWindowedPaginationLinks("https://www.moto.it/usate", new NameValueCollection(), 23, 1, 6);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, pagination.GetPaginationBlock(list, null));
            // Block 4 skips (4 − 1) × 6 = 18 items, which leaves 19 to 23.
            Assert.Equal(new[] { 19, 20, 21, 22, 23 }, pagination.GetPaginationBlock(list, 4));
            // Block 5 would skip 24 items, more than the 23 that exist, so it is empty.
            Assert.Empty(pagination.GetPaginationBlock(list, 5));
        }

        [Fact]
        public void SetDistance_OrdersByDistanceThenCertification_UnknownOfficesFarthest()
        {
            // One dealer with two offices; the target coordinates below are the second office's
            // own.
            using var api = Content(("dealers", "[{\"Dealer\":{\"CodConc\":\"C7001\"},\"Sedi\":[" +
                "{\"node_key\":\"" + OfficeUdine + "\",\"officeLatitude\":\"46.0711\",\"officeLongitude\":\"13.2346\"}," +
                "{\"node_key\":\"" + OfficePordenone + "\",\"officeLatitude\":\"45.9564\",\"officeLongitude\":\"12.6615\"}]}]"));
            var tristar = new TristarService(ContentOptions(api), _cache, NullLogger<TristarService>.Instance, _tenant);
            // Bike 3 has no office, and bike 5's office is unknown to the dealer data.
            List<MotorCycle> Stock() => new List<MotorCycle> { Bike(1, "a", "n", 1, Certification.Approved, office: OfficeUdine), Bike(2, "b", "n", 1, Certification.Approved, office: OfficePordenone),
                Bike(3, "c", "n", 1, Certification.Approved), Bike(4, "d", "n", 1, Certification.Triumph, office: OfficeUdine), Bike(5, "e", "n", 1, Certification.Approved, office: Guid.NewGuid()) };

            var up = tristar.SetDistance(Stock(), new FiltersDTO { lat = 45.9564, lng = 12.6615 }, "distanceup");
            // Bike 2 is at the target, so its distance is 0. Bikes 4 and 1 share the other office,
            // and Triumph-certified 4 comes first. Bikes 3 and 5 get 10000 and come last.
            Assert.Equal("2,4,1,3,5", Uids(up));
            Assert.Equal(0, up[0].DistanceFromATarget, 3);
            Assert.InRange(up[1].DistanceFromATarget, 45, 50);
            Assert.Equal(10000, up[3].DistanceFromATarget);
            // Descending order puts the 10000 bikes first, yet 4 still comes before 1 at equal
            // distance.
            Assert.Equal("3,5,4,1,2", Uids(tristar.SetDistance(Stock(), new FiltersDTO { lat = 45.9564, lng = 12.6615 }, "distancedown")));
            // Without coordinates, every bike gets 10000.
            Assert.All(tristar.SetDistance(Stock(), new FiltersDTO(), "distanceup"), b => Assert.Equal(10000, b.DistanceFromATarget));
        }

        [Fact]
        public void TristarModels_VersionsWithoutFinancingOrPriceLeftOut_EmptyContentGivesNoModels()
        {
            // Speed Twin versions: 12000 with financing, " 0 " and "" with financing, and 9000
            // with no financing field. Only the 12000 version is expected to remain.
            using var api = Content(("models", Models("{\"mvPrice\":\"12000\",\"collegamentoFinanziamento\":[\"f\"]},{\"mvPrice\":\" 0 \",\"collegamentoFinanziamento\":[\"f\"]}," +
                "{\"mvPrice\":\"\",\"collegamentoFinanziamento\":[\"f\"]},{\"mvPrice\":\"9000\"}")));
            var tristar = new TristarService(ContentOptions(api), _cache, NullLogger<TristarService>.Instance, _tenant);

            var model = tristar.GetModels().Modelli.Single();
            Assert.Equal(("speed-twin", "12000"), (model.node_url, model.versioni.Single().mvPrice));
            // Tiger's only version has empty financing, so the whole model is dropped.
            Assert.Null(tristar.GetVehicleModelDetail(2));

            // Has its own cache, separate from the _cache used above, and a models URL with no
            // file behind it. The pages URL is not set at all.
            var missing = new TristarService(Options.Create(new DataProvidersOptions { MotorCycleModelsAPI = api.BaseUrl + "/none" }), BasicsTests.NewCache(), NullLogger<TristarService>.Instance, _tenant);
            Assert.Empty(missing.GetModels().Modelli);
            Assert.Empty(missing.GetPages());
        }
    }
}
