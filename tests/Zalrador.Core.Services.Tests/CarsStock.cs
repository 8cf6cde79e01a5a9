/*
 * Builds one disposable test world per instance: a uniquely named temporary SQLite file, a folder
 * of JSON documents served by a stub content API, and a stub WellaVio server. The constructor
 * points the process-wide connection setting at the file, starts the content server, installs a
 * static service provider, seeds live cars, accessories, one sold car and two images, and writes
 * an empty policy document for dealer 1001. Service and Provider call Use again before opening
 * contexts, because the setting is an environment variable another fixture may have changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Stubs;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.Images;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Utils;
using Zalrador.Core.Services.Vehicles;
using Zalrador.Core.Services.WellaVioService;

namespace Zalrador.Core.Services.Tests
{
    /// <summary>
    /// The cars' test world: one SQLite stock database (dealer 1001, its parent 1000, a sold car, accessories,
    /// images), a content-API stand-in serving the dealers' stock policies, and a WellaVio stand-in.
    /// </summary>
    public sealed class CarsStock : IDisposable
    {
        /// <summary>
        /// UIDs of the seeded cars; each begins with the ID of the dealer it is seeded under, 1001,
        /// or 1000 for Kuga.
        /// </summary>
        public const long Puma = 1001001, Puma2 = 1001002, Focus = 1001003, Fiesta = 1001004, Transit = 1001005, Golf = 1001006, Polo = 1001007, Kuga = 1000010, Sold = 1001099;

        /// <summary>
        /// A fresh GUID per instance, so two fixtures alive at once never share a database file.
        /// </summary>
        public string File { get; } = Path.Combine(Path.GetTempPath(), "cars-" + Guid.NewGuid().ToString("N") + ".db");
        /// <summary>
        /// Root folder behind ContentApi; Write maps a relative path such as "policies/1001" to a
        /// JSON file under it.
        /// </summary>
        public string Content { get; } = Path.Combine(Path.GetTempPath(), "cars-content-" + Guid.NewGuid().ToString("N"));
        public StubServer ContentApi { get; }
        public WellaVioServer WellaVio { get; } = new WellaVioServer();

        public CarsStock()
        {
            // Runs before the context factories below so that the contexts they create open this
            // fixture's file.
            Use();
            ContentApi = ContentApiServer.Start(Content);
            // A static shared by the whole process, so whichever fixture assigns it last supplies
            // these options to every test.
            VehicleExtensions.Instance = new ServiceCollection()
                .Configure<ImageServiceOptions>(o => o.ImageCompressionLevel = 85)
                .Configure<DataProvidersOptions>(o => { })
                .BuildServiceProvider();
            using var stock = new VehiclesDbContextFactory().CreateDbContext(null);
            // Polo carries StatusCode 1, the Ducati VehicleType "M", and Kuga and Ranger belong to
            // dealer 1000, which gives the tests cars they expect to be absent from dealer 1001's
            // plain stock.
            stock.Vehicles.AddRange(
                Car(1, Puma, "Ford", "Puma", "nuova", 24000, 0, b: "CRV", promo: "S", code: "26"),
                Car(2, Puma2, "Ford", "Puma", "nuova", 24000, 0, b: "CRV", code: "26"),
                Car(3, Focus, "Ford", "Focus", "usata", 15000, 40000, b: "B2V", len: "4400", warranty: 38, code: "2", rata: 250),
                Car(4, Fiesta, "Ford", "Fiesta", "km 0", 14000, 10, b: "CC"),
                Car(5, Transit, "Ford", "Transit Custom", "usata", 28000, 60000, type: "R", b: "FUR", lat: 45.46, lng: 9.19),
                Car(6, Golf, "Volkswagen", "Golf", "usata", 12000, 80000, b: "B2V", len: "4200", warranty: 25, lat: 46.06, lng: 13.23),
                Car(7, Polo, "Volkswagen", "Polo", "usata", 9000, 100000, b: "CC", status: 1),
                Car(8, 1001008, "Ducati", "Monster", "usata", 8000, 5000, type: "M"),
                Car(10, Kuga, "Ford", "Kuga", "nuova", 33000, 0, b: "SUV", type: "F", dealer: 1000),
                Car(11, 1000011, "Ford", "Ranger", "usata", 30000, 20000, dealer: 1000));
            stock.VehicleAccessoriesStandard.AddRange(Standard(1, "Clima automatico"), Standard(1, "Cruise control"));
            // The first two rows belong to vehicle ID 1, the Puma; the last targets ID 99, which
            // is the sold car seeded below, not a live one.
            stock.VehicleAccessories.AddRange(
                new VehicleAccessory { IDVehicle = 1, IDDealer = 1001, Type = "L", Description = "Tappetini", Price = 0 },
                new VehicleAccessory { IDVehicle = 1, IDDealer = 1001, Type = "O", Description = "Tetto apribile", Price = 900 },
                new VehicleAccessory { IDVehicle = 99, IDDealer = 1001, Type = "O", Description = "Gancio traino", Price = 400 });
            stock.SaveChanges();
            // The sold car lives in its own context and is seeded with ImagesCount null; the image
            // stored for it below is what later reads report.
            using var sold = new VehiclesDbContextFactory().CreateSoldDbContext(null);
            sold.VehiclesSold.Add(Car(99, Sold, "Ford", "Kuga", "usata", 21000, 50000, b: "SUV", type: "F", images: null));
            sold.SaveChanges();
            using var images = new ImagesDbContextFactory().CreateDbContext(null);
            var imageService = new VehicleImageService(new VehiclesImagesProvider(Options.Create(new DataProvidersOptions()), images), Options.Create(new ImageServiceOptions()));
            // A 2000x1000 source, from which the image service derives the resized versions the
            // tests read back, such as 1024x512.
            imageService.VehicleImageStore(Puma, 1001, "puma.jpg", 0, Picture(2000, 1000));
            imageService.VehicleImageStore(Sold, 1001, "kuga.jpg", 0, Picture(400, 300));
            // Default policy document for dealer 1001 at the folder Service reads unless told
            // otherwise; an empty object, so no dealer overrides apply.
            Write("stock-data/1001", "{}");
        }

        /// <summary>Points the data layer's one setting at this world's database.</summary>
        public void Use() => Environment.SetEnvironmentVariable(DataConnection.SETTING, "Data Source=" + File);

        /// <summary>
        /// The path is relative to Content with ".json" appended, so "stock-data/1001" becomes
        /// Content/stock-data/1001.json; parent folders are created first, strings are written as
        /// they are, any other object is serialized with Json.NET, and an existing file is
        /// replaced.
        /// </summary>
        public void Write(string path, object content)
        {
            string file = Path.Combine(Content, path + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, content as string ?? JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// RetailPrice is price + 1000; RegistrationYear is 0 for 0 km, otherwise 2026 - km / 20000
        /// in integer division (40000 km gives 2024, 10 km gives 2026); PF_ValoreRata is 180 only
        /// for Volkswagen. LastUpdate moves forward one day per id and InsertionDate back (id % 3)
        /// * id days: 0 for id 3, 4 for id 4, 10 for id 5.
        /// </summary>
        public static Vehicle Car(int id, long uid, string brand, string model, string macro, double price, int km, string type = "A", string b = "B2V",
            string len = null, int? warranty = null, string promo = "N", string code = null, double? rata = null, int? status = 0,
            double lat = 45.96, double lng = 12.66, int dealer = 1001, int? images = 1) => new Vehicle
        {
            ID = id, UID = uid, IDDealer = dealer, Brand = brand, Model = model, ModelGroup = model, Version = model + " 1.0", VehicleType = type,
            BodyStyleCode = b, Length = len, Fuel = brand == "Ford" ? "Benzina" : "Gasolio", Transmission = "Manuale", MacroUsageCode = macro,
            UsageTypeCode = code ?? "", RetailPrice = price + 1000, SalePrice = price, Km = km, RegistrationYear = km == 0 ? 0 : 2026 - km / 20000,
            WarrantyCode = warranty, IsPromo = promo, MonthlyPayment = rata, PF_ValoreRata = brand == "Volkswagen" ? 180 : null, StatusCode = status,
            Latitude = lat, Longitude = lng, ImagesCount = images, Colour = "Blu", InteriorsColour = "Nero", LastUpdate = new DateTime(2026, 1, 1).AddDays(id),
            InsertionDate = new DateTime(2025, 12, 31).AddDays((id % 3) * -id)
        };

        private static VehicleAccessoryStandard Standard(int vehicle, string description) =>
            new VehicleAccessoryStandard { IDVehicle = vehicle, IDDealer = 1001, Description = description };

        /// <summary>
        /// A blank image of the given size encoded as PNG, so tests can check the dimensions of the
        /// resized versions.
        /// </summary>
        public static byte[] Picture(int width, int height)
        {
            using var image = new Image<Rgba32>(width, height);
            using var stream = new MemoryStream();
            image.SaveAsPng(stream);
            return stream.ToArray();
        }

        /// <summary>The stock service of a dealer, joined as a site joins it.</summary>
        public VehicleService Service(Tenant tenant = null, ICacheHandler cache = null, string policies = "stock-data")
        {
            // Repeated because the environment variable may have been repointed since the
            // constructor ran.
            Use();
            tenant ??= new Tenant { ID = "1001", Name = "Autosalone Test" };
            cache ??= BasicsTests.NewCache();
            // policies picks the content folder used as the stock-data API; a dealer's document
            // sits under it as the tenant ID, as in stock-data/1001.
            var options = Options.Create(new DataProvidersOptions { VehiclesStockDataAPI = ContentApi.BaseUrl + "/" + policies + "/" });
            // Every dependency is built anew on each call, sharing only the given cache and
            // tenant.
            return new VehicleService(cache, Provider(), new VehiclesImagesProvider(options, new ImagesDbContextFactory().CreateDbContext(null)), tenant,
                new FinancialService(Options.Create(new FinancialServiceOptions())),
                new VehiclesStockDataService(options, cache, tenant, NullLogger<VehiclesStockDataService>.Instance),
                new Zalrador.Core.Services.WellaVioService.WellaVioService(Options.Create(new WellaVioServiceOptions { UrlRate = WellaVio.UrlRate, UrlFinanziamento = WellaVio.UrlFinanziamento })),
                new HostingEnvironmentService("Development"));
        }

        public VehiclesProvider Provider()
        {
            Use();
            var factory = new VehiclesDbContextFactory();
            return new VehiclesProvider(factory.CreateDbContext(null), factory.CreateSoldDbContext(null));
        }

        /// <summary>
        /// The SQLite pools are cleared so that no pooled connection still holds the database file
        /// when it is deleted.
        /// </summary>
        public void Dispose()
        {
            ContentApi.Dispose();
            WellaVio.Dispose();
            Directory.Delete(Content, true);
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            System.IO.File.Delete(File);
        }
    }
}
