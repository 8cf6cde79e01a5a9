/*
 * Exercises the vehicle service and its helpers against one shared CarsStock: stock reads and
 * their cleaning, filters, facet summaries, orderings, subsets, scarcity merging, dealer policy
 * overrides, caching, images, financing and the model service. Most tests ask _stock.Service for a
 * new service, optionally with another tenant, cache or policy folder, and compare UIDs in order.
 * Tests that insert rows use dealers 3003 and 3004, so dealer 1001's seeded stock, which other
 * tests count, stays as seeded. The financing, image and WellaVio tests build their services
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using SixLabors.ImageSharp;
using Xunit;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Data.WellaVioModels;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.Images;
using Zalrador.Core.Services.Models;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Vehicles;
using Zalrador.Core.Services.WellaVioService;
using static Zalrador.Core.Services.Tests.CarsStock;

namespace Zalrador.Core.Services.Tests
{
    /// <summary>
    /// xUnit builds one CarsStock for the whole class and disposes it after the last test, while a
    /// new CarsTests instance is made for each test.
    /// </summary>
    public class CarsTests : IClassFixture<CarsStock>
    {
        private readonly CarsStock _stock;

        public CarsTests(CarsStock stock)
        {
            _stock = stock;
            // Repoints the process-wide connection setting at this fixture before every test.
            _stock.Use();
        }

        /// <summary>
        /// Keeps the service's order, so each Equal on UIDs checks order as well as membership.
        /// </summary>
        private static long[] Uids(IEnumerable<Vehicle> vehicles) => vehicles.Select(v => v.UID).ToArray();

        // V1
        [Fact]
        public void GetAllVehicles_CleansTheStockAndAddsAccessoriesAndImageSizes()
        {
            var service = _stock.Service();
            // Six cars: Polo (StatusCode 1), the Ducati (type "M") and dealer 1000's cars are
            // absent.
            var all = service.GetAllVehicles(true, true);

            Assert.Equal(new[] { Puma, Puma2, Focus, Fiesta, Transit, Golf }, Uids(all));
            var puma = all.First(v => v.UID == Puma);
            Assert.Equal(new[] { "Clima automatico", "Cruise control" }, puma.StandardAccessories);
            Assert.Equal(new[] { "Tetto apribile" }, puma.OptionalAccessories);
            Assert.Empty(puma.FreeAccessories);
            // The 2000x1000 picture yields a 1024x512 version, keeping the 2:1 ratio.
            Assert.Equal(new[] { "1024x512" }, puma.ImagesDataSize);
            // The Puma was seeded with RegistrationYear 0 because it has 0 km, so 2026 comes from
            // the service.
            Assert.Equal(2026, puma.RegistrationYear);
            // Codes CRV, B2V, CC and FUR map to these names, in first-seen order.
            Assert.Equal(new[] { "Crossover", "Berlina", "City Car", "Furgone" }, all.Select(v => v.BodyStyle).Distinct());
            // With false as first argument new cars are left out.
            Assert.DoesNotContain(service.GetAllVehicles(false), v => v.MacroUsageCode == "nuova");
        }

        // V2
        [Fact]
        public void GetStockFilteredDTO_FiltersAndOrders()
        {
            // Upper case and the trailing space in "FORD " still match; of Ford's used cars Fiesta
            // is "km 0", leaving Transit 28000 then Focus 15000 in price-down order.
            var result = _stock.Service().GetStockFilteredDTO(new FiltersDTO { brand = "FORD ", usedvehicles = true, orderby = "pricedown" });
            Assert.Equal(new[] { Transit, Focus }, Uids(result));
        }

        // V3, facet counts
        [Fact]
        public void GetStockSummary_CountsEachFacetWithoutItsOwnFilter()
        {
            var service = _stock.Service();
            var filters = new FiltersDTO { brand = "ford", usedvehicles = true, maxprice = 20000 };
            // Only Focus passes all three filters, since Transit costs 28000. Each facet drops its
            // own filter: brands count used cars up to 20000 of any brand (Focus, Golf), and price
            // buckets count used Fords with no price cap, cumulatively, so 30000 holds both Focus
            // and Transit.
            var summary = service.GetStockSummary(service.GetStockFilteredDTO(filters), filters);

            Assert.Equal("Ford:1 Volkswagen:1", string.Join(" ", summary.BrandsSummary.Select(s => s.Name + ":" + s.Count)));
            Assert.Equal("Focus:1", string.Join(" ", summary.ModelsSummary.Select(s => s.Name + ":" + s.Count)));
            Assert.Equal("20000:1 30000:2", string.Join(" ", summary.MaxPriceSummary.Select(s => s.Code + ":" + s.Count)));
            Assert.Equal(20000, summary.LastSelectedMaxPrice);
            // These two totals ignore the filters: the six visible cars and the two new Pumas.
            Assert.Equal(6, summary.AllstockCount);
            Assert.Equal(2, summary.AllstockNewCount);
            Assert.Equal(1, summary.FilteredstockCount);
            Assert.Equal("Altro:1", string.Join(" ", summary.VATExcludedSummary.Select(s => s.Name + ":" + s.Count)));
            Assert.Equal("250:1", string.Join(" ", summary.MaxRataSummary.Select(s => s.Code + ":" + s.Count)));
        }

        // V4
        [Fact]
        public void GetVehicle_AndSold_AndMinimalVersion()
        {
            var service = _stock.Service();
            var puma = service.GetVehicle(Puma);
            Assert.Equal(new[] { "Clima automatico", "Cruise control" }, puma.StandardAccessories);
            Assert.Equal(new[] { "Tetto apribile" }, puma.OptionalAccessories);
            // The row ID is accepted too: 3 is Focus.
            Assert.Equal(Focus, service.GetVehicle(3).UID);
            Assert.Null(service.GetVehicle(Polo));

            // Read from the sold context: BodyStyle from code SUV, ImagesCount 1 from the stored
            // image though it was seeded null, and the accessory row on ID 99.
            var sold = service.GetVehicleSold(Sold);
            Assert.Equal(("SUV", 1), (sold.BodyStyle, sold.ImagesCount));
            Assert.Equal(new[] { "Gancio traino" }, sold.OptionalAccessories);

            // Takes an explicit dealer and null image options; unlike the full service it reports
            // "Tappetini" (type L) as a free accessory, and returns null from GetVehicleSold for a
            // live UID.
            var minimal = new VehicleServiceMinimalVersion(_stock.Provider(), new VehiclesImagesProvider(null, new ImagesDbContextFactory().CreateDbContext(null)));
            var leapPuma = minimal.GetVehicle(Puma, 1001);
            Assert.Equal(("Tappetini", "Tetto apribile"), (leapPuma.FreeAccessories.Single(), leapPuma.OptionalAccessoriesEx.Single().Description));
            Assert.Equal(1, minimal.GetVehicleSold(Sold, 1001).ImagesCount);
            Assert.Null(minimal.GetVehicleSold(Puma, 1001));
        }

        // V5
        [Fact]
        public void SubsetsOfTheStock()
        {
            var service = _stock.Service();
            // IDs 3, 6 and 7: Polo (7) is hidden, and the result order is not the order of the IDs
            // given.
            Assert.Equal(new[] { Golf, Focus }, Uids(service.GetFavourites(new[] { 3, 6, 7 })));
            var all = Uids(service.GetAllVehicles()).OrderBy(u => u).ToArray();
            // Asking for as many as the stock holds returns each car exactly once; repeated
            // because the pick is random.
            for (int i = 0; i < 5; i++)
                Assert.Equal(all, Uids(service.GetRandomVehicles(all.Length)).OrderBy(u => u));
            // Only three used cars exist, so a request for 8 returns those three.
            Assert.Equal(new[] { Golf, Transit, Focus }, Uids(service.GetSampleVehicles(8, "usata")));
            Assert.Equal(new[] { Puma, Golf }, Uids(service.GetSampleVehicles(2, "usata", ispromo: true)));
            // Only Puma is on promotion; tryToFillSequence tops up to the count asked, here with
            // Puma2, while without it only Puma comes back.
            Assert.Equal(new[] { Puma, Puma2 }, Uids(service.GetVehiclesOnPromotion(2, "", priorityOnBrand: "ford", tryToFillSequence: true)));
            Assert.Equal(new[] { Puma }, Uids(service.GetVehiclesOnPromotion(2, "")));
        }

        // V5 same vehicles and their fallbacks
        [Fact]
        public void GetSameVehicles_SameBodyNearPriceThenFallbacks()
        {
            var service = _stock.Service();
            // Focus (B2V, 15000) matches Golf on body style; the car itself is never returned.
            Assert.Equal(new[] { Golf }, Uids(service.GetSameVehicles(Focus, 3)));
            Assert.Equal(new[] { Golf, Fiesta }, Uids(service.GetSameVehicles(Focus, 3, SameBody: true, onlyNearPrive: true)));
            // randomVehicle fills up to the count asked, 4, from the rest of the stock.
            var random = service.GetSameVehicles(Focus, 4, randomVehicle: true);
            Assert.Equal(4, random.Count);
            Assert.DoesNotContain(Focus, Uids(random));
            // With applyScarcity true, Puma2 is merged into the Puma entry, as the ApplyScarcity
            // test shows, and nothing is left to suggest.
            Assert.Equal(new[] { Puma2 }, Uids(service.GetSameVehicles(Puma, 3, applyScarcicty: false)));
            Assert.Empty(service.GetSameVehicles(Puma, 3, applyScarcicty: true));
            // Transit, the only van, gets no suggestion.
            Assert.Empty(service.GetSameVehicles(Transit, 3));
        }

        // V5 fill-ups: no repeats, only the kind asked for
        [Fact]
        public void SubsetsOfTheStock_FillUpsWithoutRepeatsAndOfTheKindAsked()
        {
            var service = _stock.Service();
            // Asking for all six with fill-up returns each car once, whatever the order.
            Assert.Equal(new[] { Puma, Puma2, Focus, Fiesta, Transit, Golf }.OrderBy(u => u),
                Uids(service.GetVehiclesOnPromotion(6, "", priorityOnBrand: "ford", tryToFillSequence: true)).OrderBy(u => u));
            // Random, so repeated 20 times; four are asked but only three used cars exist, and
            // none repeats.
            for (int i = 0; i < 20; i++)
                Assert.Equal(new[] { Focus, Transit, Golf }, Uids(service.GetSampleVehicles(4, "usata", mixVehicle: true)).OrderBy(u => u));
            // onlyMacroUsageCode drops Fiesta ("km 0") from the near-price list above and keeps
            // random picks to used cars.
            Assert.Equal(new[] { Golf }, Uids(service.GetSameVehicles(Focus, 3, onlyMacroUsageCode: "usata", SameBody: true, onlyNearPrive: true)));
            Assert.All(service.GetSameVehicles(Focus, 4, onlyMacroUsageCode: "usata", randomVehicle: true), v => Assert.Equal("usata", v.MacroUsageCode));
        }

        // V3 slider, V7 filters and V8 path entries: equal content, equal hash; a copy keeps every criterion
        [Fact]
        public void StockSummarySlider_AndFiltersAndPathInfoByContent()
        {
            var service = _stock.Service();
            var filters = new FiltersDTO { newvehicles = true };
            // In slider mode both price facets list the bucket codes 20000 and 30000 for the new
            // stock.
            var slider = service.GetStockSummary(service.GetStockFilteredDTO(filters), filters, slider: true);
            Assert.Equal(new[] { "20000", "30000" }, slider.MaxPriceSummary.Select(s => s.Code));
            Assert.Equal(new[] { "20000", "30000" }, slider.MinPriceSummary.Select(s => s.Code));

            // Equal content gives equal hash, and lists are compared by their items rather than by
            // reference.
            Assert.Equal(new FiltersDTO { brand = "ford" }.GetHashCode(), new FiltersDTO { brand = "ford" }.GetHashCode());
            Assert.Equal(new FiltersDTO { vehicletypes = new List<int> { 0, 1 } }.GetHashCode(), new FiltersDTO { vehicletypes = new List<int> { 0, 1 } }.GetHashCode());
            // Copy keeps paging, vehicle type and both flags.
            var copy = new FiltersDTO { pageSize = 24, vehicletype = "auto", mobilecontext = true, UsedAndBusinsessCarsAsASingleStock = true }.Copy();
            Assert.Equal((24, "auto", true, true), (copy.pageSize, copy.vehicletype, copy.mobilecontext, copy.UsedAndBusinsessCarsAsASingleStock));

            // With MapPathInfoComparer, entries sharing an EncodedValue count once despite
            // different case or Parent, so four entries give 2.
            var paths = new HashSet<MapPathInfo>(new MapPathInfoComparer())
            {
                new MapPathInfo { OriginalValue = "Ford", EncodedValue = "ford" },
                new MapPathInfo { OriginalValue = "FORD", EncodedValue = "ford" },
                new MapPathInfo { OriginalValue = "Golf", Parent = "Volkswagen", EncodedValue = "golf" },
                new MapPathInfo { OriginalValue = "Golf", Parent = "VW", EncodedValue = "golf" }
            };
            Assert.Equal(2, paths.Count);
        }

        // V6
        [Fact]
        public void ApplyScarcity_MergesOnlyIdenticalNewCars()
        {
            var service = _stock.Service();
            var stock = service.GetAllVehicles();
            // Puma2 merges into Puma (Scarcity 2) and the rest sort price down: Transit 28000,
            // Puma 24000, Focus 15000, Fiesta 14000, Golf 12000.
            var merged = service.ApplyScarcity(stock, "pricedown");
            Assert.Equal(new[] { Transit, Puma, Focus, Fiesta, Golf }, Uids(merged));
            Assert.Equal(2, merged.First(v => v.UID == Puma).Scarcity);

            // The third Puma differs in UsageTypeCode ("2" against "26") and the second in Colour,
            // so no two are identical and all three stay.
            var apart = new List<Vehicle> { Car(1, 1, "Ford", "Puma", "nuova", 1, 0, code: "26"), Car(2, 2, "Ford", "Puma", "nuova", 1, 0, code: "26"), Car(3, 3, "Ford", "Puma", "nuova", 1, 0, code: "2") };
            apart[1].Colour = "Rosso";
            Assert.Equal(3, service.ApplyScarcity(apart).Count);
        }

        // V7
        [Fact]
        public void FilterTexts_ForSeoAndQueryString()
        {
            var service = _stock.Service();
            var filters = new FiltersDTO { usedvehicles = true, fordapproved = true, brand = "ford", model = "focus", maxkm = 50000, minprice = 10000 };
            // Usage, category, brand, model, km cap and minimum price, with thousands separated by
            // a dot.
            Assert.Equal("Usate Ford Approved Ford Focus Fino a 50.000 km Da Euro 10.000", service.FiltersParametersToString(filters));
            // With true only usage, brand and model remain.
            Assert.Equal("Usate Ford Focus", service.FiltersParametersToString(filters, true));
            var keys = service.FiltersParametersToDictionary(filters);
            // Sixteen keys, with unset ones holding "", as MAX_PRICE does here.
            Assert.Equal(16, keys.Count);
            Assert.Equal(("Da Euro 10.000", "FordApproved", "", "Focus"), (keys[FilterKeys.MIN_PRICE], keys[FilterKeys.CATEGORIES], keys[FilterKeys.MAX_PRICE], keys[FilterKeys.MODEL]));
            var query = new NameValueCollection { { "brand", "ford" }, { "model", "focus" } };
            // Values are joined with a space; given a key name, only that parameter's value comes
            // back.
            Assert.Equal("ford focus", service.QueryStringParametersToString(query));
            Assert.Equal("focus", service.QueryStringParametersToString(query, "model"));
        }

        // V8
        [Fact]
        public void PathSegmentsMap_DistancesAndBodyStyles()
        {
            var service = _stock.Service();
            // Keys are encoded path segments; "transit custom" with a space is found as well as
            // "transit-custom", and hidden Polo has no entry.
            var map = service.GetPathSegmentsMap();
            Assert.Equal(("Ford", null), (map["ford"].OriginalValue, map["ford"].Parent));
            Assert.Equal(("Transit Custom", "Ford"), (map["transit-custom"].OriginalValue, map["transit custom"].Parent));
            Assert.True(map.ContainsKey("volkswagen") && map.ContainsKey("golf") && !map.ContainsKey("polo"));

            // About 45 km between the default seeding point and Golf's coordinates, in unit 'K'.
            Assert.InRange(service.GeometryDistance(45.96, 12.66, 46.06, 13.23, 'K'), 44, 46);
            var stock = service.GetAllVehicles();
            // Writes DistanceFromATarget into each car in place; Golf sits on the target, so its
            // distance is 0.
            service.CalulateStockDistanceFromATarget(46.06, 13.23, stock);
            Assert.Equal(0, stock.First(v => v.UID == Golf).DistanceFromATarget, 3);
            // The body style depends on VehicleType too: type F with "fuo" gives SUV, type R with
            // "PU" gives Pick-up.
            Assert.Equal("SUV", service.GetBodyStyle(new Vehicle { VehicleType = "F", BodyStyleCode = "fuo" }));
            Assert.Equal("Pick-up", service.GetBodyStyle(new Vehicle { VehicleType = "R", BodyStyleCode = "PU" }));
        }

        // V9
        [Fact]
        public void ClearVehiclesCache_RereadsTheStock()
        {
            // Dealer 3003 with its own cache, so the rows added below stay out of dealer 1001's
            // stock.
            var tenant = new Tenant { ID = "3003" };
            var cache = BasicsTests.NewCache();
            var service = _stock.Service(tenant, cache);
            // Its policy document must exist before the first read.
            _stock.Write("stock-data/3003", "{}");
            using (var db = new VehiclesDbContextFactory().CreateDbContext(null))
            {
                db.Vehicles.Add(Car(301, 3003001, "Ford", "Ka", "usata", 5000, 90000, dealer: 3003));
                db.SaveChanges();
                // The first read caches one car.
                Assert.Single(service.GetAllVehicles());
                db.Vehicles.Add(Car(302, 3003002, "Ford", "Ka", "usata", 6000, 80000, dealer: 3003));
                db.SaveChanges();
            }
            cache.Set("OTHER_3003", 1);
            // The second Ka is in the database, but the cached stock is still returned.
            Assert.Single(service.GetAllVehicles());
            // true clears the stock entries only, so the next read sees both cars while OTHER_3003
            // stays; the parameterless call removes OTHER_3003 too, after which Get<int> gives 0.
            Assert.True(service.ClearVehiclesCache(true));
            Assert.Equal(2, service.GetAllVehicles().Count);
            Assert.Equal(1, cache.Get<int>("OTHER_3003"));
            Assert.True(service.ClearVehiclesCache());
            Assert.Equal(0, cache.Get<int>("OTHER_3003"));
        }

        // V10
        [Fact]
        public void FinancialService_InstalmentRatesAndCosts()
        {
            var financial = new FinancialService(Options.Create(new FinancialServiceOptions { Presets = new List<PresetParameters> { new PresetParameters { TipoUsato = "usata", TAN = 6 } } }));
            // "USATA" finds the "usata" preset whatever the case. At TAN 6 the monthly rate is
            // 0.5%, so 10000 × 0.005 / (1 − 1.005^−36) = 304.22; TAEG is 1.005^12 − 1 = 6.17%, and
            // 304.22 × 36 − 10000 = 951.92.
            var plain = new FinancingDTO { importFinanc = 10000, nrate = 36, presetParameter = financial.GetPresetValue("USATA") };
            Assert.Equal(304.22, financial.GetRata(plain));
            Assert.Equal(6, financial.GetTAN(plain));
            Assert.Equal(6.17, financial.GetTAEG(plain));
            Assert.Equal(951.92, financial.CostoTotaleDelCredito(plain));

            var preset = new PresetParameters { TAN = 6, DurataPredefinita = 36, SpeseFinanziamento = 300, ImpostaDiBollo = 0.25, MinimoImpostaDiBollo = 16, EstrattoConto = 3, TAEGMax = 9, ImportoMinimoFinanziamento = 3000 };
            var costs = new FinancingDTO { presetParameter = preset };
            // 10325 matches 10000 plus 300 SpeseFinanziamento plus 25, which is 0.25% of 10000 and
            // above the 16 minimum; the instalment scales with it: 304.22 × 1.0325 = 314.11.
            costs.importFinanc = financial.ImportoFinanziato(10000, costs);
            Assert.Equal(10325, costs.importFinanc);
            Assert.Equal(314.11, financial.GetRata(costs));
            // The costs lift TAEG above TAN but keep it under TAEGMax 9; durations 12 and 24 come
            // back disabled.
            Assert.InRange(financial.GetTAEG(costs), 8, 9);
            Assert.Equal(new[] { 12, 24 }, financial.GetDisableRate(costs).disableRateNum);
            // 10000 − 3000 = 7000, the price minus the second argument.
            Assert.Equal(7000, financial.advancedPaymentMax(10000, 3000));
        }

        // V2 filters
        [Fact]
        public void Filters_UsageRangesVicDistanceAndMonthlyPayment()
        {
            var service = _stock.Service();
            // Passes false as second argument and hands separate and presets through.
            List<Vehicle> Filter(FiltersDTO f, bool separate = false, List<PresetParameters> presets = null) => service.GetStockFilteredDTO(f, false, separate, presets);

            Assert.Equal(new[] { Puma, Puma2 }, Uids(Filter(new FiltersDTO { newvehicles = true, model = "puma" })));
            // An empty brand sets no brand filter; price bounds are inclusive, so Fiesta 14000 and
            // Golf 12000 both pass. Sorted by UID because order is not under test here.
            Assert.Equal(new[] { Fiesta, Golf }, Uids(Filter(new FiltersDTO { km0 = true, usedvehicles = true, brand = "" , maxprice = 14000, minprice = 12000 }).OrderBy(v => v.UID)));
            // maxkm is inclusive: Focus at 40000 stays, Transit at 60000 goes.
            Assert.Equal(new[] { Fiesta, Focus }, Uids(Filter(new FiltersDTO { maxkm = 40000, minprice = 1 , brand = "ford", usedvehicles = true, km0 = true })));
            Assert.Equal(new[] { Transit }, Uids(Filter(new FiltersDTO { vic = true })));
            // With separate true, Transit (type R) is left out of the used cars.
            Assert.Equal(new[] { Golf, Focus }, Uids(Filter(new FiltersDTO { usedvehicles = true }, true)));
            Assert.Equal(new[] { Focus }, Uids(Filter(new FiltersDTO { fordapproved = true })));
            // Golf at distance 0 first, then the four cars at the default point, and Transit, the
            // farthest, last.
            Assert.Equal(new[] { Golf, Puma, Puma2, Focus, Fiesta, Transit }, Uids(Filter(new FiltersDTO { lat = 46.06, lng = 13.23, orderby = "distanceup" })));
            // Golf passes 200 with PF_ValoreRata 180, while Focus's MonthlyPayment of 250 is over.
            Assert.Equal(new[] { Golf }, Uids(Filter(new FiltersDTO { importRata = 200 })));
            var presets = new List<PresetParameters> { new PresetParameters { TAN = 6, DurataPredefinita = 36 } };
            // Matches a 6%, 36-month instalment on price minus 5000: Fiesta's 9000 gives about
            // 273.80 and Golf's 7000 about 212.95, while Focus's 10000 gives 304.22, over 300.
            Assert.Equal(new[] { Golf, Fiesta }, Uids(Filter(new FiltersDTO { importRata = 300, advancePayment = 5000 }, false, presets)));
        }

        /// <summary>
        /// Each order key runs over Ford's visible cars; values are read by reflection and compared
        /// with a sorted copy, so equal values, such as the two Pumas' prices, cannot fail the
        /// check.
        /// </summary>
        [Theory]
        [InlineData("priceup", nameof(Vehicle.SalePrice), false)]
        [InlineData("pricedown", nameof(Vehicle.SalePrice), true)]
        [InlineData("kmup", nameof(Vehicle.Km), false)]
        [InlineData("kmdown", nameof(Vehicle.Km), true)]
        [InlineData("modelup", nameof(Vehicle.Model), false)]
        [InlineData("modeldown", nameof(Vehicle.Model), true)]
        [InlineData("lastupdateup", nameof(Vehicle.LastUpdate), false)]
        [InlineData("lastupdatedown", nameof(Vehicle.LastUpdate), true)]
        [InlineData("annoimmup", nameof(Vehicle.RegistrationYear), false)]
        [InlineData("annoimmdown", nameof(Vehicle.RegistrationYear), true)]
        [InlineData("datapubdesc", nameof(Vehicle.InsertionDate), true)]
        public void Filters_EachOrder(string order, string property, bool descending)
        {
            var values = _stock.Service().GetStockFilteredDTO(new FiltersDTO { orderby = order, brand = "ford" })
                .Select(v => (IComparable)typeof(Vehicle).GetProperty(property).GetValue(v)).ToList();
            var sorted = descending ? values.OrderByDescending(v => v).ToList() : values.OrderBy(v => v).ToList();
            // Puma, Puma2, Focus, Fiesta and Transit.
            Assert.Equal(5, values.Count);
            Assert.Equal(sorted, values);
        }

        // Dealer stock policies
        [Fact]
        public void DealerPolicies_PublishDatesPriceOverridesAndDisabledCars()
        {
            // Publication windows are set relative to now, so the outcome does not depend on when
            // the test runs.
            DateTime past = DateTime.Now.AddDays(-10), future = DateTime.Now.AddDays(10);
            // Builds one override record in the JSON shape of the policy document.
            object Pers(long uid, bool pubblica, DateTime from, DateTime to) => new
            {
                vehicle = new { UID = uid, RetailPrice = 26000, PrezzoOptional = 500, firstSale = 1500, extrasale = 500, RataMensile = 199, CondizioniDiVendita = "Fino a esaurimento" },
                pubblica, dataPub = from, finePub = to, isOffer = true, descrizioneOfferta = "Offerta"
            };
            // Puma is published in window, Focus unpublished, and Golf's window not yet open; the
            // carline lists hide Puma models and Transit Custom, and Fiesta is hidden by UID.
            _stock.Write("policies/1001", new
            {
                Vehicles = new[] { Pers(Puma, true, past, future) },
                VehiclesUsed = new[] { Pers(Focus, false, past, future), Pers(Golf, true, future, future.AddDays(1)) },
                DisableCarline = new[] { "PUMA" }, DisableVehicles = new long[0],
                DisableCarlineUsed = new[] { "Transit Custom" }, DisableVehiclesUsed = new[] { Fiesta }
            });
            var stock = _stock.Service(policies: "policies").GetAllVehicles(true, false, true);

            // The carline rule removes Puma2 but keeps the Puma holding a published, in-window
            // override.
            Assert.Equal(new[] { Puma, Golf }, Uids(stock));
            var puma = stock[0];
            // 24500 matches 26000 + 500 optional − 1500 − 500, and TotalDiscount 2000 is 1500 +
            // 500.
            Assert.Equal((24500d, 2000d, "S", "Offerta", "Fino a esaurimento"), (puma.SalePrice.Value, puma.TotalDiscount, puma.IsPromo, puma.DiscountDescription, puma.TermsOfSale));
            Assert.True(puma.HasDiscountOverride && puma.HasWellaVioFinancing);
            var golf = stock[1];
            // Golf's override has not opened, so its seeded prices show: 13000 retail against
            // 12000 sale gives a primary discount of 1000.
            Assert.Equal((12000d, 1000d, "Sconto", false), (golf.SalePrice.Value, golf.RetailPricePrimaryDiscount.Value, golf.RetailPricePrimaryDiscountLabel, golf.HasDiscountOverride));
        }

        [Fact]
        public void DealerPolicies_OneDisableListAndOverridesWithoutOptionalOrExtraDiscount()
        {
            DateTime past = DateTime.Now.AddDays(-10), future = DateTime.Now.AddDays(10);
            // Only DisableCarline and DisableVehiclesUsed are given, and the overrides carry no
            // PrezzoOptional or extrasale.
            _stock.Write("policies-one-list/1001", new
            {
                Vehicles = new[] { new { vehicle = new { UID = Puma, RetailPrice = 26000, firstSale = 1500 }, pubblica = true, dataPub = past, finePub = future } },
                VehiclesUsed = new[] { new { vehicle = new { UID = Golf, RetailPrice = 13000 }, pubblica = true, dataPub = past, finePub = future } },
                DisableCarline = new[] { "Focus" },
                DisableVehiclesUsed = new[] { Fiesta }
            });
            var stock = _stock.Service(policies: "policies-one-list").GetAllVehicles(true, false, true);

            // The new-car carline list does not hide the used Focus, while Fiesta is hidden by
            // UID.
            Assert.Equal(new[] { Puma, Puma2, Focus, Transit, Golf }, Uids(stock));
            // 26000 − 1500 = 24500, with optional price 0.
            Assert.Equal((24500d, 0d), (stock[0].SalePrice.Value, stock[0].OptionalPrice.Value));
            // Golf takes the override's 13000 as its sale price.
            Assert.Equal(13000d, stock[4].SalePrice.Value);
        }

        [Fact]
        public void Stock_DecimalLengthAndFilterOverCarsWithoutColourBase()
        {
            // Dealer 3004, so the rows added below stay out of dealer 1001's stock.
            var service = _stock.Service(new Tenant { ID = "3004" });
            _stock.Write("stock-data/3004", "{}");
            using (var db = new VehiclesDbContextFactory().CreateDbContext(null))
            {
                db.Vehicles.Add(Car(401, 3004001, "Ford", "Ka", "usata", 5000, 90000, len: "3650.5", dealer: 3004));
                var blue = Car(402, 3004002, "Ford", "Fiesta", "usata", 7000, 70000, dealer: 3004);
                blue.ColourBase = "Blu";
                db.Vehicles.Add(blue);
                db.SaveChanges();
            }

            // A length with a decimal part, 3650.5, still classifies as City Car, and 4350.0 as
            // Berlina.
            Assert.Equal("City Car", service.GetAllVehicles().First(v => v.UID == 3004001).BodyStyle);
            Assert.Equal("Berlina", service.GetBodyStyle(new Vehicle { VehicleType = "A", BodyStyleCode = "B2V", Length = "4350.0" }));
            // Only the car with ColourBase set matches, regardless of case; the Ka, with none, is
            // skipped without error.
            Assert.Equal(new long[] { 3004002 }, Uids(service.GetStockFilteredDTO(new FiltersDTO { colourbase = "blu" })));
        }

        // Parent dealer's new cars
        [Fact]
        public void ParentDealerNewCars_AddedOnceAcrossCacheMisses()
        {
            // Dealer 1001 is set to show its parent 1000's new cars as well as its own.
            var tenant = new Tenant { ID = "1001", Retailer = new Retailer { HasParent = true, ParentID = "1000", ShowParentNewVehiclesStock = true, ShowNewVehiclesStock = true } };
            var service = _stock.Service(tenant);
            // Kuga appears once whichever first argument is used.
            Assert.Equal(1, service.GetAllVehicles(true, true).Count(v => v.UID == Kuga));
            Assert.Equal(1, service.GetAllVehicles(true, false).Count(v => v.UID == Kuga));
            // The parent's used Ranger is not taken.
            Assert.DoesNotContain(service.GetAllVehicles(), v => v.UID == 1000011);
            // With its own new stock turned off, Kuga is the only new car; a new service reads the
            // stock again under the changed flag.
            tenant.Retailer.ShowNewVehiclesStock = false;
            Assert.Equal(new[] { Kuga }, Uids(_stock.Service(tenant).GetAllVehicles().Where(v => v.MacroUsageCode == "nuova")));
        }

        // M2
        [Fact]
        public void VehicleImages_StoredInEachVersionAndReadBack()
        {
            using var context = new ImagesDbContextFactory().CreateDbContext(null);
            var images = new VehicleImageService(new VehiclesImagesProvider(null, context), Options.Create(new ImageServiceOptions()));
            // Landscape 2000x1000 at position 0 and portrait 300x600 at position 1, both for
            // vehicle 777.
            images.VehicleImageStore(777, 1001, "front.png", 0, Picture(2000, 1000));
            images.VehicleImageStore(777, 1001, "side.png", 1, Picture(300, 600));

            Assert.Equal(2, images.VehicleImagesCount(777));
            // Five versions of the landscape picture, 1280, 1024, 640, 320 and 160 wide, each
            // keeping 2:1.
            Assert.Equal("1280x640 1024x512 640x320 320x160 160x80", string.Join(" ", Enumerable.Range(0, 5).Select(v => images.VehicleImageSizeAsString(777, 0, (ImageSizeVersions)v))));
            // The portrait stays 300x600 in version 0, is 320x640 in version 2 and 80x160 in
            // version 4.
            Assert.Equal("300x600 320x640 80x160", string.Join(" ", new[] { 0, 2, 4 }.Select(v => images.VehicleImageSizeAsString(777, 1, (ImageSizeVersions)v))));
            var info = images.VehicleImageInfo(777, 0, ImageSizeVersions.Small);
            // The name stays as given, while the MIME type reads image/jpeg.
            Assert.Equal(("front.png", "image/jpeg", 1001), (info.ImageName, info.MimeType, info.IDDealer));
            Assert.Equal(320, Image.Load(images.VehicleImage(info.IDImage)).Width);
            Assert.Equal(160, Image.Load(images.VehicleImage(777, 0, ImageSizeVersions.XSmall)).Width);
            // URL form: images/vehicles/{UID}/{position}/{version name}.
            Assert.Equal("images/vehicles/777/1/large", new Vehicle { UID = 777 }.VehicleUrlImage(1, ImageSizeVersions.Large));
            Assert.Equal("1024x512", new Vehicle { UID = 777 }.VehicleImageSizeAsString(0, ImageSizeVersions.Gallery));

            // Deletes every image of 777, after which the size string is empty.
            images.VehicleImagesDeleteAll(777);
            Assert.Equal(0, images.VehicleImagesCount(777));
            Assert.Equal("", images.VehicleImageSizeAsString(777, 0, ImageSizeVersions.Large));
        }

        // V11
        [Fact]
        public void WellaVio_FinancingAndDurationsFromTheApi()
        {
            var wellaVio = new Zalrador.Core.Services.WellaVioService.WellaVioService(Options.Create(new WellaVioServiceOptions { UrlRate = _stock.WellaVio.UrlRate, UrlFinanziamento = _stock.WellaVio.UrlFinanziamento }));
            // The stub answers 15300 financed over 36 rates at 471.72 with TAN 6.9.
            var financing = wellaVio.GetInfoFinanziamento(new WellaVioRequest { uid = Puma, prezzoVeicolo = 20000, importoAnticipo = 5000, numeroRate = 36 });
            Assert.Equal((0, 15300d, 36, 471.72, 6.9), (financing.CodiceErrore, financing.ImportoFinanziato, financing.NumeroRate, financing.ImportoRata, financing.TAN));
            Assert.InRange(financing.TAEG, 8.5, 9.5);
            // 30 rates comes back with error code 3.
            Assert.Equal(3, wellaVio.GetInfoFinanziamento(new WellaVioRequest { prezzoVeicolo = 20000, numeroRate = 30 }).CodiceErrore);

            // Durations from 12 to 84 in steps of 12; the 36-rate entry equals the financing
            // call's instalment.
            var durations = wellaVio.GetRateDisponibili(new WellaVioRateRequest { uid = Puma, prezzoVeicolo = 20000, importoAnticipo = 5000 });
            Assert.Equal((0, "12 24 36 48 60 72 84"), (durations.CodiceErrore, string.Join(" ", durations.InfoRate.Select(r => r.NumeroRate))));
            Assert.Equal(471.72, durations.InfoRate[2].ImportoRata);
            // A price of 1000 is refused with code 2 and no durations.
            var refused = wellaVio.GetRateDisponibili(new WellaVioRateRequest { prezzoVeicolo = 1000 });
            Assert.Equal((2, 0), (refused.CodiceErrore, refused.InfoRate.Count));

            // An address where the call fails: errors come back as code 1 and an empty list
            // instead of an exception.
            var down = new Zalrador.Core.Services.WellaVioService.WellaVioService(Options.Create(new WellaVioServiceOptions { UrlRate = "http://127.0.0.1:9/x", UrlFinanziamento = "http://127.0.0.1:9/x" }));
            Assert.Equal(1, down.GetInfoFinanziamento(new WellaVioRequest()).CodiceErrore);
            Assert.Empty(down.GetRateDisponibili(new WellaVioRateRequest()).InfoRate);
        }

        // C8
        [Fact]
        public void ModelService_RangeLinksAndUsedCounts()
        {
            // ContentApiFixture and CarSite supply the content services ModelService needs;
            // ModelsAPI is derived from CompanyAPI so models come from the "models" document
            // written below.
            using var api = new ContentApiFixture();
            var tenant = new Tenant { ID = "1001", Name = "Autosalone Test", UrlProvinceSegment = "pordenone", Provinces = new[] { "Pordenone" }, Cities = new[] { "Udine" } };
            var site = new CarSite(api, tenant);
            site.Options.Value.ModelsAPI = site.Options.Value.CompanyAPI.Replace("/company/", "/models");
            Guid focus = Guid.NewGuid(), category = Guid.NewGuid();
            // Each entry gets one version with id × 10, so GetVehicleVersionModelDetail(10) finds
            // Focus.
            object Model(int id, string name, string type, string cat, Guid key = default) => new { id, key, name, grpMod = name, urlTipologiaModello = type, categoriaModello = cat, urlCategoriaModello = cat.ToLower(), Versioni = new[] { new { id = id * 10 } } };
            // Focus carries two categories and the key the promotion links to.
            site.Write("models", new[] { Model(1, "Focus", "auto", "Berline-1;Sportive", focus), Model(2, "Mustang", "auto", "Sportive"), Model(3, "Transit Custom", "veicoli-commerciali", "Furgoni") });
            site.Write("offers", new { categorie = new[] { new { key = category, urlName = "promo-auto", name = "Promo auto" } }, promozioni = new[] { new { id = 5, key = Guid.NewGuid(), idCategoria = category, urlName = "focus-promo", modello = new[] { new { key = focus } } } } });
            var models = new ModelService(site.Options, site.Cache, site.Company, site.Offers, _stock.Service(), site.Offices, tenant, NullLogger<ModelService>.Instance);

            // Only Focus comes back, though Mustang is also "auto".
            Assert.Equal(new[] { "Focus" }, models.GetVehiclesModels().Select(m => m.name));
            Assert.Equal("Transit Custom", models.GetCommercialVehicleModelDetail(3).name);
            Assert.Equal("Focus", models.GetVehicleVersionModelDetail(10).name);
            // "Berline-1;Sportive" is split at ';' and the suffix dropped, giving two category
            // names.
            Assert.Equal("Berline Sportive", string.Join(" ", models.GetVehiclesModelsAllCategories().Values));
            Assert.Equal("furgoni", models.GetCommercialVehiclesModelsCategories().Single().Key);
            // The promotion links to Focus by its key and to its category by idCategoria.
            var promo = models.GetLinkedPromos(models.GetVehicleModelDetail(1)).Single();
            Assert.Equal(("focus-promo", "promo-auto"), (promo.Offer.urlName, promo.Category.urlName));
            Assert.Equal("Focus", models.GetLinkedModel(promo.Offer).name);
            Assert.True(models.IsModelNameValid("transit-custom") && !models.IsModelNameValidButMustBeRedirect("transit-custom"));
            // Counts used cars in the stock: Focus has 1, while Puma exists only as new cars.
            Assert.Equal(1, models.GetUsedVehiclesCountByGRPMOD("Focus"));
            Assert.Equal(0, models.GetUsedVehiclesCountByGRPMOD("Puma"));
        }
    }
}
