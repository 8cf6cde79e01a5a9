/*
 * Seeds the motorcycle, image, Infocar and sitemap tables for dealer 3001. It then exercises the
 * motorcycle stock service, image service, pagination, Infocar, sitemap, TristarService and
 * MotorCycleModelService. The database file comes from DataConnection.SETTING. Seeding runs before
 * any service reads the tables, and MotorCycleExtensions.Instance is set before the bike's
 * VehicleUrlImage extension is called. The ContentApiServer serves the /moto-ext/ endpoints used
 * by the Tristar, model and offer calls.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Stubs;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Images;
using Zalrador.Core.Services.Models;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Offers;
using Zalrador.Core.Services.Sitemaps;
using Zalrador.Core.Services.Tristar;
using Zalrador.Core.Services.Utils;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Example
{
    public static partial class Program
    {
        // Motorcycles, images, pagination, Infocar, sitemaps (jobs M1-M5) on the SQLite database, and the
        // motorcycle content of TristarService and MotorCycleModelService (T9, T10) from example/content/moto-ext/.
        static partial void MotorCycles(ICacheHandler cache)
        {
            // A value set earlier is kept, so this part then shares that database. Otherwise a
            // file with a random name is created in the temp folder.
            if (Environment.GetEnvironmentVariable(DataConnection.SETTING) == null)
                Environment.SetEnvironmentVariable(DataConnection.SETTING, "Data Source=" + Path.Combine(Path.GetTempPath(), "zalrador-example-" + Guid.NewGuid().ToString("N") + ".db"));
            var tenant = new Tenant { ID = "3001", IdFord = "T3001", Name = "Tristar Moto" };
            // The tenant ID string "3001" is parsed to the int 3001 and becomes the DealerID of
            // every seeded row.
            SeedMotorCycles(int.Parse(tenant.ID));

            using var api = ContentApiServer.Start(Path.Combine(AppContext.BaseDirectory, "content"));
            string ext = api.BaseUrl + "/moto-ext/";
            var options = Options.Create(new DataProvidersOptions
            {
                MotorCycleExternalSite = ext + "site/",
                MotorCycleExternalSitePages = ext + "pages/",
                MotorCycleModelsAPI = ext + "models",
                MotorCycleOffersAPI = ext + "offers/",
                MotorCycleOffersDealerAPI = ext + "offersdealer/",
                MotorCycleDealerLocationAPI = ext + "dealers"
            });
            // The same images provider is passed to MotorCycleService and, further down, to
            // MotorCycleImageService.
            var imagesProvider = new MotorCyclesImagesProvider(options, new MotorCycleImagesDbContextFactory().CreateDbContext(null));
            var motorCycles = new MotorCycleService(cache, new MotorCyclesProvider(new MotorCyclesDbContextFactory().CreateDbContext(null)),
                imagesProvider, tenant, new HostingEnvironmentService("Production"));

            // M1: a search, its summary, one bike, same bikes
            var filters = new FiltersDTO { usedvehicles = true };
            // Bikes 300101 to 300103 are seeded with usage 13 and bike 300104 with usage 26; this
            // search asks for used bikes only.
            var found = motorCycles.GetStockFilteredDTO(filters);
            Console.WriteLine($"moto search (used, {motorCycles.FiltersParametersToString(filters)}): {string.Join(", ", found.Select(m => $"{m.Model} [{m.enumCert}]"))}");
            var summary = motorCycles.GetStockSummary(found, filters);
            // Last() throws if MaxPriceSummary is empty.
            Console.WriteLine($"moto summary: {summary.FilteredstockCount} of {summary.AllstockCount}; certifications {string.Join(", ", summary.CertificationSummary.Select(s => s.Name + " " + s.Count))}; licenses {string.Join(", ", summary.LicenseSummary.Select(s => s.Code + " " + s.Count))}; up to {summary.MaxPriceSummary.Last().Name} euro");
            // 300101 is the only bike seeded with accessories (two of type "S" and one of type
            // "O") and with images (orders 0 and 1).
            var bike = motorCycles.GetVehicle(300101);
            Console.WriteLine($"moto bike: {bike.Brand} {bike.Model} {bike.Version}, {bike.MacroUsageCode}, {bike.ImagesCount} images, standard: {string.Join(", ", bike.StandardAccessories)}; optional: {string.Join(", ", bike.OptionalAccessories)}");
            Console.WriteLine($"moto same bikes: {string.Join(", ", motorCycles.GetSameVehicles(300101).Select(m => m.Model))}");

            // M2: image URL (the MotorCycle extension), size and info
            MotorCycleExtensions.Instance = new ServiceCollection().AddOptions()
                .AddSingleton(options).Configure<ImageServiceOptions>(o => o.ImageCompressionLevel = 80).BuildServiceProvider();
            // This service gets default ImageServiceOptions, not the compression level 80
            // registered in the extension provider just above.
            var images = new MotorCycleImageService(imagesProvider, Options.Create(new ImageServiceOptions()));
            // Index 1 is the second of the two Large images seeded with ImageOrder 0 and 1.
            var info = images.VehicleImageInfo(bike.UID, 1, ImageSizeVersions.Large);
            Console.WriteLine($"moto image: {bike.VehicleUrlImage(1, ImageSizeVersions.Large)}, {images.VehicleImageSizeAsString(bike.UID, 1, ImageSizeVersions.Large)}, {info.MimeType}, {images.VehicleImage(bike.UID, 1, ImageSizeVersions.Large).Length} bytes");

            // M3: a page of links for a path, and its block
            var pagination = new PaginationService();
            // The current page is 4, as the printed label shows. The query collection carries
            // brand=triumph for the generated links.
            var pager = pagination.GenerateWindowedPaginationLinks("https://www.tristarmoto.it/moto/usate", new NameValueCollection { { "brand", "triumph" } }, 45, 4, 6, 5);
            Console.WriteLine($"pagination (page 4 of {pager.TotalPages}): {string.Join(" ", pager.PagerItems.Where(i => i.IsVisible).Select(i => (i.IsCurrentItem ? "*" : "") + i.ItemIndex))}; next {pager.nextPage}");
            // Enumerable.Range(1, 45) produces the numbers 1 to 45, which are passed with block 4.
            Console.WriteLine($"pagination block 4: {string.Join(", ", pagination.GetPaginationBlock(Enumerable.Range(1, 45).ToList(), 4))}");

            // M4, M5: Infocar families, the dealer's sitemap
            var infocar = new InfocarDataService(new MemoryCache(new MemoryCacheOptions()), new InfocarDataProvider(new InfocarDbContextFactory().CreateDbContext(null)));
            // Infocar gets its own MemoryCache rather than the shared cache handler.
            Console.WriteLine($"infocar families: {string.Join(", ", infocar.GetAllFamilies().Select(f => f.Brand + " " + f.Family))}");
            // The sitemap service is given the tenant, and the seed stored two URLs under DealerID
            // 3001.
            var sitemap = new SitemapsService(new SitemapsProvider(new SitemapsDbContextFactory().CreateDbContext(null)), tenant, NullLogger<SitemapsService>.Instance).GetSitemap();
            Console.WriteLine($"sitemap {sitemap.DealerID}: {string.Join(", ", sitemap.Urls.Select(u => u.Loc))}");

            // T10: TristarService
            var tristar = new TristarService(options, cache, NullLogger<TristarService>.Instance, tenant);
            Console.WriteLine($"tristar company: {(tristar.GetCompany() != null ? "loaded" : "missing")}; pages {string.Join(", ", tristar.GetPages().Select(p => p.node_url))}; page 'officina-triumph' {tristar.GetEditorialPage("officina-triumph").node_url}");
            Console.WriteLine($"tristar models (with financing and price): {string.Join(", ", tristar.GetModels().Modelli.Select(m => $"{m.node_url} {string.Join("/", m.versioni.Select(v => v.mvPrice))}"))}; detail 101 {tristar.GetVehicleModelDetail(101).node_url}");
            Console.WriteLine($"tristar promos: {tristar.GetPromos().Count}; dealers {string.Join(", ", tristar.GetDealers().Select(d => d.Dealer.CodConc + " (" + d.Sedi.Count + " sedi)"))}");
            // The target point is passed through FiltersDTO lat and lng, with "distanceup" as the
            // order.
            var near = tristar.SetDistance(motorCycles.GetAllVehicles(), new FiltersDTO { lat = 45.9564, lng = 12.6615 }, "distanceup");
            Console.WriteLine($"tristar distance from Pordenone: {string.Join(", ", near.Select(m => $"{m.Model} {m.DistanceFromATarget:0} km"))}");

            // T9: MotorCycleModelService with the linked promos (national and dealer, expired left out)
            var offers = new MotorCycleOfferService(options, cache, tenant, NullLogger<MotorCycleOfferService>.Instance);
            // The model service takes the offer service and the same motorcycle service, so the
            // linked promos and the stock come from the same sources as above.
            var models = new MotorCycleModelService(options, cache, offers, motorCycles, tenant, NullLogger<MotorCycleModelService>.Instance);
            Console.WriteLine($"moto models: {string.Join(", ", models.GetModels().Modelli.Select(m => m.node_url))}; 'Speed Twin 1200' valid {models.IsModelNameValid("Speed Twin 1200")}; linked promos of 101: {string.Join(", ", models.GetLinkedPromos(101).Select(p => p.node_url))}");
        }

        /// <summary>
        /// Returns at once if the dealer already has bikes, so running it again on the same file
        /// adds nothing. The image and sitemap rows further down are only added on a first run.
        /// </summary>
        private static void SeedMotorCycles(int dealerID)
        {
            using var db = new MotorCyclesDbContextFactory().CreateDbContext(null);
            if (db.MotorCycles.Any(m => m.DealerID == dealerID))
                return;
            // Two fixed office ids. Bike compares against udine to decide whether Location is
            // "Udine" or "Pordenone".
            Guid udine = Guid.Parse("0a7e0000-0000-4000-8000-00000000000a"), pordenone = Guid.Parse("0a7e0000-0000-4000-8000-00000000000b");
            // Bike leaves RegistrationDate null when usage is 26, and sets InsertionDate to day
            // uid % 100 of January; for example 300103 gets day 3. License is "patente " followed
            // by the license code.
            MotorCycle Bike(long uid, string model, string body, int usage, int km, decimal price, Certification cert, string license, Guid office, int year) => new MotorCycle
            {
                UID = uid, DealerID = dealerID, CodConc = "C3001", ubicazione = office.ToString(), Brand = "Triumph", Model = model, Version = model + " base",
                VehicleType = "M", BodyStyle = body, Fuel = "benzina", Transmission = "manuale", EmissionClass = "Euro 5", License = "patente " + license, LicenseCode = license,
                Location = office == udine ? "Udine" : "Pordenone", UsageTypeCode = usage, Km = km, SalePrice = price, enumCert = cert,
                RegistrationDate = usage == 26 ? null : new DateTime(year, 3, 1), InsertionDate = new DateTime(2026, 1, (int)(uid % 100)), LastUpdate = new DateTime(2026, 2, 1)
            };
            // 300104 passes year 0, but usage 26 means new DateTime(0, 3, 1) is never evaluated,
            // so no exception is thrown.
            db.MotorCycles.AddRange(
                Bike(300101, "Speed Twin 1200", "naked", 13, 8000, 11900, Certification.Approved, "A", udine, 2022),
                Bike(300102, "Tiger 900 GT", "enduro", 13, 21000, 13500, Certification.ReGeneration, "A", pordenone, 2020),
                Bike(300103, "Trident 660", "naked", 13, 3000, 7900, Certification.Approved, "A2", udine, 2023),
                Bike(300104, "Street Triple RS", "naked", 26, 0, 12900, Certification.Triumph, "A", udine, 0));
            db.MotorCycleAccessories.AddRange(
                new MotorCycleAccessory { UIDVehicle = 300101, Type = "S", Description = "ABS cornering" },
                new MotorCycleAccessory { UIDVehicle = 300101, Type = "S", Description = "Cruise control" },
                new MotorCycleAccessory { UIDVehicle = 300101, Type = "O", Description = "Borse laterali" });
            db.SaveChanges();

            // Each of the two images gets its own ImageLink for bike 300101, with ImageOrder 0 or
            // 1 and the Large size version.
            using var images = new MotorCycleImagesDbContextFactory().CreateDbContext(null);
            for (int order = 0; order < 2; order++)
            {
                var link = new MotorCycleImageLink { UIDVehicle = 300101, ImageOrder = order };
                images.MotorCycleImages.Add(new MotorCycleImage { IDImage = Guid.NewGuid(), ImageLink = link, ImageSizeVersion = (int)ImageSizeVersions.Large, MimeType = "image/jpeg", LastUpdate = DateTime.Now, ImageData = new byte[] { 0xFF, 0xD8, 0xFF, (byte)order } });
            }
            images.SaveChanges();

            using var infocar = new InfocarDbContextFactory().CreateDbContext(null);
            // Families are added only while the table is empty, independently of the early return
            // on bikes.
            if (!infocar.InfocarFamilies.Any())
            {
                infocar.InfocarFamilies.AddRange(new Zalrador.Core.Data.Interfaces.InfocarFamilies { Brand = "Triumph", Family = "Speed Twin" },
                    new Zalrador.Core.Data.Interfaces.InfocarFamilies { Brand = "Triumph", Family = "Tiger" });
                infocar.SaveChanges();
            }

            using var sitemaps = new SitemapsDbContextFactory().CreateDbContext(null);
            // Both sitemap URLs are stored under the dealer being seeded.
            sitemaps.SitemapUrls.AddRange(new SitemapUrl { DealerID = dealerID, Loc = "https://www.tristarmoto.it/", LastMod = new DateTime(2026, 2, 1) },
                new SitemapUrl { DealerID = dealerID, Loc = "https://www.tristarmoto.it/moto/usate", LastMod = new DateTime(2026, 2, 1) });
            sitemaps.SaveChanges();
        }
    }
}
