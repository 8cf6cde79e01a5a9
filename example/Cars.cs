/*
 * Builds a SQLite stock database in a temporary file, seeds it, and runs VehicleService through
 * search, summary, subsets, scarcity, SEO texts, cache clearing and financing, followed by the
 * image and model services. The connection string is put into the DataConnection.SETTING
 * environment variable before any DbContext factory is used. VehicleExtensions.Instance is set to
 * a provider holding the options and image settings before any vehicles are loaded. The content
 * server supplies company, offices, offers, models and stock data, and WellaVioServer supplies the
 * two financing URLs. SeedCars has to finish before VehicleService reads the tables, and the Puma
 * loaded in V1 is reused for the WellaVio requests.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Stubs;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Data.WellaVioModels;
using Zalrador.Core.Services;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.Images;
using Zalrador.Core.Services.Models;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Offers;
using Zalrador.Core.Services.Offices;
using Zalrador.Core.Services.Utils;
using Zalrador.Core.Services.Vehicles;
using Zalrador.Core.Services.WellaVioService;

namespace Zalrador.Example
{
    public static partial class Program
    {
        /// <summary>
        /// Cars: the stock of dealer 1001 (and its parent 1000) in a SQLite database seeded here, searched,
        /// summed up and financed; the dealer's stock policies and models come from the content-API stand-in
        /// (example/content), financing from the WellaVio stand-in.
        /// </summary>
        static partial void Cars(ICacheHandler cache)
        {
            Console.WriteLine("== Cars (stock database)");
            // The file name is fixed, so deleting it first makes every run seed an empty database.
            // File.Delete does not throw when the file is missing.
            string db = Path.Combine(Path.GetTempPath(), "zalrador-example-cars.db");
            File.Delete(db);
            // The database location is passed through this environment variable, so it has to be
            // set before the first factory creates a context. It is left set when this method
            // returns.
            Environment.SetEnvironmentVariable(DataConnection.SETTING, "Data Source=" + db);
            using var contentApi = ContentApiServer.Start(Path.Combine(AppContext.BaseDirectory, "content"));
            using var wellaVioApi = new WellaVioServer();
            // Only the six endpoints these services need are set; all other options keep their
            // defaults.
            var options = Options.Create(new DataProvidersOptions
            {
                CompanyAPI = contentApi.BaseUrl + "/company/",
                OfficeAPI = contentApi.BaseUrl + "/offices/",
                OffersAPI = contentApi.BaseUrl + "/offers",
                OffersDealerAPI = contentApi.BaseUrl + "/offers-dealer/",
                ModelsAPI = contentApi.BaseUrl + "/cars-models/models",
                VehiclesStockDataAPI = contentApi.BaseUrl + "/stock-data/"
            });
            // This static provider lives beyond this method until another part replaces it, as
            // Leads does. It carries the options and an image setup with compression level 85 and
            // a maximum of 72 DPI.
            VehicleExtensions.Instance = new ServiceCollection()
                .AddSingleton(options)
                .Configure<ImageServiceOptions>(o => { o.ImageCompressionLevel = 85; o.ImageMaxDPI = 72; })
                .BuildServiceProvider();
            // The dealer is 1001 with parent 1000. The seed adds one car for dealer 1000 (row 10),
            // which is why the parent-stock flags matter here.
            var tenant = new Tenant
            {
                ID = "1001", Name = "Autosalone Esempio", UrlProvinceSegment = "pordenone", Provinces = new[] { "Pordenone" }, Cities = new[] { "Udine", "Sacile" },
                Retailer = new Retailer { HasParent = true, ParentID = "1000", ShowParentNewVehiclesStock = true, ShowNewVehiclesStock = true }
            };

            var factory = new VehiclesDbContextFactory();
            // The image service gets its own images DbContext. It is handed to SeedCars so the
            // seed can store a picture for every car.
            var images = new VehicleImageService(new VehiclesImagesProvider(options, new ImagesDbContextFactory().CreateDbContext(null)),
                VehicleExtensions.Instance.GetRequiredService<IOptions<ImageServiceOptions>>());
            SeedCars(factory, images);

            // Each provider gets fresh contexts from the factories. The hosting environment is
            // given as "Development".
            var vehicles = new VehicleService(cache, new VehiclesProvider(factory.CreateDbContext(null), factory.CreateSoldDbContext(null)),
                new VehiclesImagesProvider(options, new ImagesDbContextFactory().CreateDbContext(null)), tenant,
                new FinancialService(Options.Create(new FinancialServiceOptions())),
                new VehiclesStockDataService(options, cache, tenant, NullLogger<VehiclesStockDataService>.Instance),
                new WellaVioService(Options.Create(new WellaVioServiceOptions { UrlRate = wellaVioApi.UrlRate, UrlFinanziamento = wellaVioApi.UrlFinanziamento })),
                new HostingEnvironmentService("Development"));
            // This local formatter prints brand, model, usage and price. The :0 format rounds the
            // price to whole units, so 14500.6 would print as 14501.
            string Cars(System.Collections.Generic.IEnumerable<Vehicle> list) => string.Join(", ", list.Select(v => $"{v.Brand} {v.Model} {v.MacroUsageCode} {v.SalePrice:0}"));

            // V1 the stock, with the parent's new cars, the dealer's policies and accessories
            var stock = vehicles.GetAllVehicles(true, true, true);
            // First throws if UID 123456 is missing. That car is seeded as row ID 1, and its
            // standard and optional accessories are linked to it through IDVehicle 1.
            var puma = stock.First(v => v.UID == 123456);
            Console.WriteLine($"stock: {stock.Count} cars ({Cars(stock)}); Puma at {puma.SalePrice:0} (policy), "
                + $"accessories {string.Join("/", puma.StandardAccessories)} + {string.Join("/", puma.OptionalAccessories)}, image sizes {string.Join(" ", puma.ImagesDataSize)}");
            // V2 a filtered search, V3 its summary
            var filters = new FiltersDTO { brand = "ford", usedvehicles = true, km0 = true, maxprice = 20000, orderby = "priceup" };
            // Among the seeded rows, only the Focus (15500, used) and the Fiesta (14500, km 0) are
            // cars of that brand that are used or km 0 and priced under 20000. The used Transit
            // Custom costs 27000, which is above the cap.
            var found = vehicles.GetStockFilteredDTO(filters, true);
            Console.WriteLine($"search Ford used/km0 up to 20.000: {Cars(found)}");
            // The summary is built from the filtered list together with the filters that produced
            // it.
            var summary = vehicles.GetStockSummary(found, filters, false, true);
            Console.WriteLine($"summary: brands {string.Join(" ", summary.BrandsSummary.Select(s => s.Name + ":" + s.Count))}, "
                + $"models {string.Join(" ", summary.ModelsSummary.Select(s => s.Name + ":" + s.Count))}, prices {string.Join(" ", summary.MaxPriceSummary.Select(s => s.Name + ":" + s.Count))}, "
                + $"all {summary.AllstockCount} (new {summary.AllstockNewCount}, used {summary.AllstockUsedCount}, km0 {summary.AllstockKm0Count})");
            // The only seeded car with a MonthlyPayment is the Focus, set to 240 in SeedCars,
            // which is below the 250 limit used here.
            Console.WriteLine($"monthly payment up to 250: {Cars(vehicles.GetStockFilteredDTO(new FiltersDTO { importRata = 250 }))}");
            // V4 one car, a sold car, the minimal version (LEAP)
            var focus = vehicles.GetVehicle(700003);
            // 700099 exists only in the sold-cars table, where it was stored with VehicleType "F"
            // and a null ImagesCount.
            var sold = vehicles.GetVehicleSold(700099);
            // The minimal version is built with its own providers and no tenant, so its GetVehicle
            // call receives the dealer 1001 explicitly.
            var minimal = new VehicleServiceMinimalVersion(new VehiclesProvider(factory.CreateDbContext(null), factory.CreateSoldDbContext(null)),
                new VehiclesImagesProvider(options, new ImagesDbContextFactory().CreateDbContext(null)));
            Console.WriteLine($"one car: {focus.Brand} {focus.Version}, {focus.BodyStyle}, {focus.Km} km, {focus.RegistrationYear}; "
                + $"sold: {sold.Model} {sold.BodyStyle} with {sold.ImagesCount} image(s); minimal: {minimal.GetVehicle(123456, 1001).FreeAccessories.FirstOrDefault()}");
            // V5 subsets: favourites, random, sample, promotions, same cars
            Console.WriteLine($"favourites: {Cars(vehicles.GetFavourites(new[] { 3, 6 }))}; random: {vehicles.GetRandomVehicles(2).Count}; "
                + $"sample used: {Cars(vehicles.GetSampleVehicles(2))}; on promotion: {Cars(vehicles.GetVehiclesOnPromotion(2, "", priorityOnBrand: "ford", tryToFillSequence: true))}");
            // Named arguments are used for the last two options; 3 is passed together with the
            // Focus UID.
            Console.WriteLine($"same cars as the Focus: {Cars(vehicles.GetSameVehicles(700003, 3, onlyNearPrive: true))}");
            // V6 scarcity
            var scarce = vehicles.ApplyScarcity(vehicles.GetAllVehicles());
            // First throws if the Puma is missing from the scarcity result.
            Console.WriteLine($"scarcity: {scarce.Count} entries, Puma x{scarce.First(v => v.UID == 123456).Scarcity}");
            // V7 SEO texts
            Console.WriteLine($"filters text: '{vehicles.FiltersParametersToString(filters)}', H1 '{vehicles.FiltersParametersToString(filters, true)}', "
                + $"brand key '{vehicles.FiltersParametersToDictionary(filters)[FilterKeys.BRAND]}'");
            // V8 path segments, distance, body style
            var map = vehicles.GetPathSegmentsMap();
            // The first point (45.96, 12.66) is the Latitude and Longitude that Car gives every
            // seeded vehicle.
            Console.WriteLine($"path map: {string.Join(" ", map.Keys.Take(8))}; Pordenone-Udine {vehicles.GeometryDistance(45.96, 12.66, 46.06, 13.23, 'K'):0} km; "
                + $"body of a type F 'FUO': {vehicles.GetBodyStyle(new Vehicle { VehicleType = "F", BodyStyleCode = "FUO" })}");
            // V9 cache
            Console.WriteLine($"clear stock cache: {vehicles.ClearVehiclesCache(true)}, stock again {vehicles.GetAllVehicles().Count}");
            // V10 financing
            var financial = new FinancialService(Options.Create(new FinancialServiceOptions()));
            // A 10000 loan in 36 instalments, with the preset carrying TAN 6 and EstrattoConto 3.
            // All three calculations below receive this same object.
            var loan = new FinancingDTO { importFinanc = 10000, nrate = 36, presetParameter = new PresetParameters { TAN = 6, EstrattoConto = 3 } };
            Console.WriteLine($"financing 10.000 at 6% in 36: instalment {financial.GetRata(loan)}, TAEG {financial.GetTAEG(loan)}, total cost {financial.CostoTotaleDelCredito(loan)}");
            // V11 WellaVio
            var wellaVio = new WellaVioService(Options.Create(new WellaVioServiceOptions { UrlRate = wellaVioApi.UrlRate, UrlFinanziamento = wellaVioApi.UrlFinanziamento }));
            // SalePrice is nullable, so .Value throws when there is no price. The price used is
            // the one on the Puma loaded in V1, which the V1 line prints as the policy price
            // rather than the seeded 24000.
            var offer = wellaVio.GetInfoFinanziamento(new WellaVioRequest { codiceDealer = "1001", uid = 123456, prezzoVeicolo = puma.SalePrice.Value, importoAnticipo = 5000, numeroRate = 48 });
            // This request repeats the dealer, car, price and down payment of the previous one but
            // leaves out numeroRate, and it lists the available durations.
            var durations = wellaVio.GetRateDisponibili(new WellaVioRateRequest { codiceDealer = "1001", uid = 123456, prezzoVeicolo = puma.SalePrice.Value, importoAnticipo = 5000 });
            Console.WriteLine($"WellaVio: financed {offer.ImportoFinanziato} in {offer.NumeroRate} x {offer.ImportoRata} (TAN {offer.TAN}, TAEG {offer.TAEG}); "
                + $"durations {string.Join(" ", durations.InfoRate.Select(r => r.NumeroRate + ":" + r.ImportoRata))}");
            // M2 images
            Console.WriteLine($"images of the Puma: {images.VehicleImagesCount(123456)}, {images.VehicleUrlImage(123456, 0, ImageSizeVersions.Medium)} "
                + $"{images.VehicleImageSizeAsString(123456, 0, ImageSizeVersions.Medium)}, {images.VehicleImage(123456, 0, ImageSizeVersions.Small).Length} bytes small");
            // C8 models
            var offices = new OfficeService(options, cache, tenant, NullLogger<OfficeService>.Instance);
            // ModelService receives the same VehicleService, so the used-car counts it reports
            // come from the seeded database.
            var company = new CompanyService(options, cache, tenant, offices, NullLogger<CompanyService>.Instance);
            var models = new ModelService(options, cache, company, new OfferService(options, cache, company, tenant, NullLogger<OfferService>.Instance),
                vehicles, offices, tenant, NullLogger<ModelService>.Instance);
            Console.WriteLine($"models: {string.Join(", ", models.GetVehiclesModels().Select(m => m.name))}; commercial {string.Join(", ", models.GetCommercialVehiclesModels().Select(m => m.name))}; "
                + $"Puma promos {string.Join(", ", models.GetLinkedPromos(models.GetVehicleModelDetail(1)).Select(p => p.Offer.urlName))}; used Focus cars {models.GetUsedVehiclesCountByGRPMOD("Focus")}");
        }

        /// <summary>
        /// Writes seven stock cars with their accessories to the stock context, one car to the sold
        /// context, and one PNG per UID through the image service.
        /// </summary>
        private static void SeedCars(VehiclesDbContextFactory factory, VehicleImageService images)
        {
            // Car sets VehicleType to "R" when the body code is "FUR" and to "A" otherwise, and
            // sets UsageTypeCode to "26" only for "nuova". LastUpdate is today minus the id in
            // days, so row 10 is ten days old and row 1 is the newest.
            Vehicle Car(int id, long uid, string brand, string model, string usage, double price, int km, int year, string body, int dealer = 1001) => new Vehicle
            {
                ID = id, UID = uid, IDDealer = dealer, Brand = brand, Model = model, ModelGroup = model, Version = model + " 1.0 EcoBoost", VehicleType = body == "FUR" ? "R" : "A",
                BodyStyleCode = body, Length = "4300", Fuel = "Benzina", Transmission = "Manuale", MacroUsageCode = usage, UsageTypeCode = usage == "nuova" ? "26" : "",
                RetailPrice = price, SalePrice = price, Km = km, RegistrationYear = year, IsPromo = "N", StatusCode = 0, Latitude = 45.96, Longitude = 12.66,
                ImagesCount = 1, Colour = "Blu", InteriorsColour = "Nero", LastUpdate = DateTime.Today.AddDays(-id)
            };
            // Each context is disposed before the next one is opened, because every block saves
            // and closes its own context.
            using (var stock = factory.CreateDbContext(null))
            {
                // Row IDs 1 to 6 belong to dealer 1001 and row 10 to dealer 1000. Every UID is
                // different.
                var cars = new[]
                {
                    Car(1, 123456, "Ford", "Puma", "nuova", 24000, 0, 2026, "CRV"),
                    Car(2, 123457, "Ford", "Puma", "nuova", 24000, 0, 2026, "CRV"),
                    Car(3, 700003, "Ford", "Focus", "usata", 15500, 42000, 2022, "B2V"),
                    Car(4, 700004, "Ford", "Fiesta", "km 0", 14500, 10, 2025, "CC"),
                    Car(5, 700005, "Ford", "Transit Custom", "usata", 27000, 61000, 2021, "FUR"),
                    Car(6, 700006, "Volkswagen", "Golf", "usata", 13000, 81000, 2020, "B2V"),
                    Car(10, 100010, "Ford", "Kuga", "nuova", 33000, 0, 2026, "CRV", 1000)
                };
                // Arrays count from 0, so cars[2] is the Focus with UID 700003.
                cars[2].MonthlyPayment = 240;
                stock.Vehicles.AddRange(cars);
                // Accessories are linked by row ID and dealer, not by UID. IDVehicle 1 is the Puma
                // with UID 123456.
                stock.VehicleAccessoriesStandard.Add(new VehicleAccessoryStandard { IDVehicle = 1, IDDealer = 1001, Description = "Clima automatico" });
                stock.VehicleAccessories.AddRange(
                    new VehicleAccessory { IDVehicle = 1, IDDealer = 1001, Type = "L", Description = "Tappetini", Price = 0 },
                    new VehicleAccessory { IDVehicle = 1, IDDealer = 1001, Type = "O", Description = "Tetto apribile", Price = 900 });
                // A single SaveChanges writes the cars and both accessory tables together.
                stock.SaveChanges();
            }
            using (var sold = factory.CreateSoldDbContext(null))
            {
                // After Car builds the sold car, VehicleType is changed from "A" to "F" and
                // ImagesCount is cleared.
                var kuga = Car(99, 700099, "Ford", "Kuga", "usata", 21000, 50000, 2021, "SUV");
                kuga.VehicleType = "F";
                kuga.ImagesCount = null;
                sold.VehiclesSold.Add(kuga);
                sold.SaveChanges();
            }
            // One blank 1600×1200 PNG is encoded once, and its bytes are stored for every UID,
            // including the sold car.
            using (var picture = new Image<Rgba32>(1600, 1200))
            using (var png = new MemoryStream())
            {
                picture.SaveAsPng(png);
                foreach (long uid in new long[] { 123456, 123457, 700003, 700004, 700005, 700006, 100010, 700099 })
                {
                    // Each image is stored as index 0 under dealer 1001, including UID 100010,
                    // which belongs to dealer 1000. The image calls in M2 read index 0.
                    images.VehicleImageStore(uid, 1001, uid + ".png", 0, png.ToArray());
                }
            }
        }
    }
}
