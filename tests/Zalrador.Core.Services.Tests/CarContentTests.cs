/*
 * Tests the content services of a car dealer's site against JSON files that each test writes into
 * a temporary folder served over HTTP by ContentApiServer. ContentApiFixture starts one server and
 * one folder for the whole class. Each CarSite takes a random segment that joins its option URLs
 * to its own sub-folder, and it builds the services over one tenant and one cache handler. A test
 * writes its files, then calls the services and checks their results and, where named, the cache
 * entries keyed by a name and the tenant ID. The first group checks one job per service, the
 * second the rules those jobs rest on: placeholders, office types and URLs, opening hours, offer
 * categories, featured offers, name checks and failed answers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using lanbevan.umbraco.ModelsStandard;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Stubs;
using Xunit;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.Banners;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Landings;
using Zalrador.Core.Services.Models;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.News;
using Zalrador.Core.Services.Offers;
using Zalrador.Core.Services.Offices;
using Zalrador.Core.Services.Pages;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Core.Services.Tests
{
    /// <summary>One content-API stand-in over a temp folder; each site of a test has its own sub-folder.</summary>
    public sealed class ContentApiFixture : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each fixture's folder apart, and Dispose deletes the folder
        /// together with all the sites' files.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "carcontent-" + Guid.NewGuid().ToString("N"));
        public StubServer Server { get; }

        public ContentApiFixture()
        {
            Directory.CreateDirectory(Folder);
            Server = ContentApiServer.Start(Folder);
        }

        public void Dispose()
        {
            // The server stops before its folder is deleted, so no request is answered from a
            // half-deleted tree.
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>A car dealer's site: its tenant, cache, content files and the services joined as a site joins them.</summary>
    internal sealed class CarSite
    {
        public Tenant Tenant { get; }
        /// <summary>
        /// Each site gets its own handler from BasicsTests.NewCache, and the cache assertions look
        /// up keys made of a name and the tenant ID.
        /// </summary>
        public ICacheHandler Cache { get; } = BasicsTests.NewCache();
        public IOptions<DataProvidersOptions> Options { get; }
        public OfficeService Offices { get; }
        public CompanyService Company { get; }
        public BannerService Banners { get; }
        public NewsService News { get; }
        public OfferService Offers { get; }
        public PagesService Pages { get; }
        public LandingService Landings { get; }
        public VehiclesStockDataService StockData { get; }
        private readonly string _folder;

        public CarSite(ContentApiFixture api, Tenant tenant)
        {
            // One random segment serves both the URLs and the sub-folder, so a file written at
            // path P answers base + "/" + site + "/" + P. Sites of one test never see each other's
            // files, even when they share a tenant ID.
            string site = Guid.NewGuid().ToString("N");
            string b = api.Server.BaseUrl + "/" + site;
            _folder = Path.Combine(api.Folder, site);
            Tenant = tenant;
            // URLs ending in a slash take the tenant ID after them, as the files company/1001 and
            // offices/1001 show. Those without one, such as news, offers and ford-service, are
            // written once and serve every tenant.
            Options = Microsoft.Extensions.Options.Options.Create(new DataProvidersOptions
            {
                CompanyAPI = b + "/company/", OfficeAPI = b + "/offices/", BannersAPI = b + "/banners/",
                NewsAPI = b + "/news", NewsDealerAPI = b + "/news-dealer/", OffersAPI = b + "/offers", OffersDealerAPI = b + "/offers-dealer/",
                ChiSiamoAPI = b + "/chi-siamo/", HomeAPI = b + "/home/", FordServiceAPI = b + "/ford-service",
                LandingsAPI = b + "/landings/", VehiclesStockDataAPI = b + "/stock-data/"
            });
            // Built in dependency order: CompanyService needs the OfficeService, and the banner,
            // news, offer, page and landing services need the CompanyService. The stock service
            // needs neither.
            Offices = NewOfficeService();
            Company = new CompanyService(Options, Cache, tenant, Offices, NullLogger<CompanyService>.Instance);
            Banners = new BannerService(Options, Cache, Company, tenant, NullLogger<BannerService>.Instance);
            News = new NewsService(Options, Cache, Company, tenant, NullLogger<NewsService>.Instance);
            Offers = new OfferService(Options, Cache, Company, tenant, NullLogger<OfferService>.Instance);
            Pages = new PagesService(Options, Cache, Company, tenant, NullLogger<PagesService>.Instance);
            Landings = new LandingService(Options, Cache, Company, tenant, NullLogger<LandingService>.Instance);
            StockData = new VehiclesStockDataService(Options, Cache, tenant, NullLogger<VehiclesStockDataService>.Instance);
            // Every site starts with this company file. Tests that expect the phone numbers, the
            // city plate or the valutami provider rely on it, and a test that writes company/ID
            // again replaces it.
            Write("company/" + tenant.ID, new
            {
                telVendita = "0434 111",
                telAssistenza = "0434 222",
                Comune = new { DenominazioneComune = "PORDENONE", Targa = "PN" },
                FornitoriServiziEsterni = new[] { new { IsValutazioneUsatoEnabled = true, ProviderValutazioneUsato = "valutami", UsernameValutazioneUsato = "u", PasswordValutazioneUsato = "p" } }
            });
        }

        /// <summary>
        /// A second OfficeService over the same options, cache and tenant, for checking what a new
        /// instance reads after another one has filled the cache.
        /// </summary>
        public OfficeService NewOfficeService() => new OfficeService(Options, Cache, Tenant, NullLogger<OfficeService>.Instance);

        /// <summary>Writes the answer of a content-API path: a string as it is, anything else as JSON.</summary>
        public void Write(string path, object content)
        {
            string file = Path.Combine(_folder, path + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A string is written unchanged, so tests can serve empty, broken or non-JSON bodies.
            // Anything else is serialised with Newtonsoft defaults, which keep the property names
            // of the anonymous objects.
            File.WriteAllText(file, content as string ?? JsonConvert.SerializeObject(content));
        }
    }

    public class CarContentTests : IClassFixture<ContentApiFixture>
    {
        private readonly ContentApiFixture _api;

        /// <summary>
        /// xUnit hands every test of the class the same fixture, so one server and one folder serve
        /// them all.
        /// </summary>
        public CarContentTests(ContentApiFixture api)
        {
            _api = api;
        }

        private CarSite NewSite(string id = "1001", string idFord = "12345", bool retailer = false, string seo = "pordenone")
        {
            // Defaults are tenant 1001, IdFord 12345 and SEO segment pordenone. The blank entry in
            // Cities is expected to be dropped (see GetAllCities), and retailer sites get the
            // parent 1000.
            return new CarSite(_api, new Tenant
            {
                ID = id, IdFord = idFord, Name = "Autosalone Test", Enabled = true, UrlProvinceSegment = seo,
                Provinces = new[] { "Pordenone" }, Cities = new[] { "Udine", " ", "Trieste" },
                Retailer = retailer ? new Retailer { HasParent = true, ParentID = "1000" } : null
            });
        }

        /// <summary>
        /// Indexed by (int)DayOfWeek, which starts at Sunday, so DayNames[0] is domenica.
        /// </summary>
        private static readonly string[] DayNames = { "domenica", "lunedi", "martedi", "mercoledi", "giovedi", "venerdi", "sabato" };

        /// <summary>
        /// An open slot runs from 00:00 to 23:59:59, so any time of the day falls inside it; a
        /// closed one has empty times.
        /// </summary>
        private static object Hours(bool open) => open
            ? new { closed = false, open = "00:00", close = "23:59:59" }
            : new { closed = true, open = "", close = "" };

        /// <summary>
        /// A sales department whose mornings are open on the days openOn accepts and whose
        /// afternoons are always closed. A special day, if given, is written as that date at
        /// midnight with its own morning hours.
        /// </summary>
        private static object Vendita(Func<DayOfWeek, bool> openOn, DateTime? specialDay = null, bool openOnSpecialDay = true) => new
        {
            tipo = "Vendita",
            orari = Enumerable.Range(0, 7).ToDictionary(d => DayNames[d], d => (object)new { continuato = false, mattino = Hours(openOn((DayOfWeek)d)), pomeriggio = Hours(false) }),
            SpecialDay = specialDay == null ? null : new[] { new { day = specialDay.Value.ToString("yyyy-MM-dd'T'00:00:00"), mattino = Hours(openOnSpecialDay), pomeriggio = Hours(false) } }
        };

        /// <summary>
        /// A label becomes a one-entry dictionary holding it as both key and value; with no label
        /// the dictionary is empty.
        /// </summary>
        private static object Sede(int id, string urlName, bool official, string label = null, bool principale = false, bool fordStore = false,
                                   string city = "Pordenone", string plate = "PN", object[] reparti = null) => new
        {
            id, urlName, isSedeUfficiale = official, principale, fordStore,
            labels = label == null ? new Dictionary<string, string>() : new Dictionary<string, string> { { label, label } },
            Comune = new { DenominazioneComune = city, Targa = plate },
            reparti = reparti ?? new object[0]
        };

        /// <summary>
        /// One main official office and five others whose labels name each type. Office 6 carries
        /// two type words and is expected to count as an officina.
        /// </summary>
        private static object TypedOffices() => new
        {
            maps = new object[0],
            sedi = new[]
            {
                Sede(1, "sede-pn", true, principale: true),
                Sede(2, "officina-sacile", false, "Officina Autorizzata"),
                Sede(3, "carrozzeria-pn", false, "carrozzeria"),
                Sede(4, "quick-ud", false, "Quick Lane"),
                Sede(5, "rivenditore-ts", false, "rivenditore"),
                Sede(6, "officina-e-rivendita", false, "officina rivenditore")
            }
        };

        /// <summary>
        /// Fixed category keys, so offers, links and assertions can all name the same category.
        /// </summary>
        private static readonly Guid CatAuto = new Guid("11111111-0000-0000-0000-000000000001");
        private static readonly Guid CatVans = new Guid("11111111-0000-0000-0000-000000000002");
        private static readonly Guid CatEmpty = new Guid("11111111-0000-0000-0000-000000000003");

        /// <summary>
        /// The key is built from the id, e.g. id 1 gives new Guid(1, 0, 0, eight zero bytes), so a
        /// test can look an offer up by its key.
        /// </summary>
        private static object Promo(int id, Guid category, int sortOrder, bool inHome, string urlName) =>
            new { id, key = new Guid(id, 0, 0, new byte[8]), idCategoria = category, sortOrder, inHome, urlName, modello = new object[0] };

        /// <summary>
        /// Promo auto has two offers through idCategoria and no links. Promo furgoni links offer 3
        /// and then offer 1, and holds offer 3 itself. Promo vuota has none.
        /// </summary>
        private static object NationalOffers() => new
        {
            categorie = new[]
            {
                new { key = CatAuto, urlName = "promo-auto", name = "Promo auto", LinkedPromo = new Guid[0] },
                new { key = CatVans, urlName = "promo-furgoni", name = "Promo furgoni", LinkedPromo = new[] { new Guid(3, 0, 0, new byte[8]), new Guid(1, 0, 0, new byte[8]) } },
                new { key = CatEmpty, urlName = "promo-vuota", name = "Promo vuota", LinkedPromo = new Guid[0] }
            },
            promozioni = new[]
            {
                Promo(1, CatAuto, 2, true, "puma-da-199-euro"),
                Promo(2, CatAuto, 1, false, "kuga-plug-in"),
                Promo(3, CatVans, 3, false, "transit-custom")
            }
        };

        // ---- one test per job ----

        [Fact]
        public void Company_DataCitiesLocationsSeoAddressAndTradeIn()
        {
            var site = NewSite();
            // Office 2 is in SACILE in capitals, which GetAllLocations is expected to give back as
            // Sacile.
            site.Write("offices/1001", new { maps = new object[0], sedi = new[] { Sede(1, "sede", true), Sede(2, "sacile", false, city: "SACILE") } });

            Assert.Equal("0434 111", site.Company.GetCompany().telVendita);
            // The tenant's provinces, then its cities, with the blank entry dropped.
            Assert.Equal(new[] { "Pordenone", "Udine", "Trieste" }, site.Company.GetAllCities());
            Assert.Equal(new[] { "Pordenone", "Sacile" }, site.Company.GetAllLocations());
            Assert.Equal("pordenone", site.Company.GetSeoAddress());
            Assert.True(site.Company.IsCityValid("Pordenone"));
            // Udine is among GetAllCities and still is not valid, so validity does not come from
            // that list.
            Assert.False(site.Company.IsCityValid("Udine"));
            Assert.True(site.Company.HasTradeInEnabled(out string provider));
            Assert.Equal("valutami", provider);

            var noPassword = NewSite();
            // A password of one space counts as none: trade-in is off and the provider comes back
            // null.
            noPassword.Write("company/1001", new { FornitoriServiziEsterni = new[] { new { IsValutazioneUsatoEnabled = true, ProviderValutazioneUsato = "valutami", UsernameValutazioneUsato = "u", PasswordValutazioneUsato = " " } } });
            Assert.False(noPassword.Company.HasTradeInEnabled(out provider));
            Assert.Null(provider);
        }

        [Fact]
        public void Offices_DetailMainOfficeCitiesPlatesAndFordStore()
        {
            var site = NewSite();
            site.Write("offices/1001", new
            {
                maps = new object[0],
                sedi = new[] { Sede(1, "sede-pn", true, principale: true), Sede(2, "sede-ud", true, city: "Udine", plate: "UD", fordStore: true), Sede(3, "officina-pn", false, "officina") }
            });

            Assert.Equal(3, site.Offices.GetOffices().sedi.Count);
            Assert.Equal("sede-ud", site.Offices.GetOfficeDetail(2).urlName);
            Assert.Null(site.Offices.GetOfficeDetail(9));
            Assert.Equal(1, site.Offices.GetSedePrincipale().id);
            // Three offices, two of them in Pordenone, give two cities, lower-cased.
            Assert.Equal(new[] { "pordenone", "udine" }, site.Offices.GetAllCities());
            Assert.Equal(new[] { "pordenone", "udine" }, site.Offices.GetAllLocations());
            Assert.Equal(new[] { "pn", "ud" }, site.Offices.GetAllTarga());
            Assert.True(site.Offices.IsCityValid("UDINE"));
            Assert.False(site.Offices.IsCityValid("Trieste"));
            // Office 2, which is not the main office, carries the Ford Store flag, and that is
            // enough.
            Assert.True(site.Offices.IsFordStore());
            // The offices are cached under OFFICES_ followed by the tenant ID.
            Assert.NotNull(site.Cache.Get<sediMapsDto>("OFFICES_1001"));
        }

        [Fact]
        public void Banners_SortedCityLinkAndPlaceholders_RetailerKeepsNationalOnly()
        {
            var banners = new object[]
            {
                new { sortOrder = 2, nazionale = true, name = "gamma", linkUrl = "/auto-nuove/{city}", titolo = "Da {dealername}", sottotitolo = "Tel. {telVendita}", testoCTA = "Scopri", note = (string)null },
                new { sortOrder = 1, nazionale = false, name = "evento", linkUrl = "/eventi", titolo = "Porte aperte a {citylink}", sottotitolo = "", testoCTA = "", note = "" }
            };
            var site = NewSite();
            site.Write("banners/1001", banners);
            var retailer = NewSite(retailer: true);
            retailer.Write("banners/1001", banners);

            var list = site.Banners.GetBanners();
            // Sorted by sortOrder, so evento (1) comes before gamma (2).
            Assert.Equal(new[] { "evento", "gamma" }, list.Select(b => b.name));
            // {city} and {citylink} become the tenant's SEO segment, {dealername} its name and
            // {telVendita} the company's phone, and a null note becomes empty.
            Assert.Equal("/auto-nuove/pordenone", list[1].linkUrl);
            Assert.Equal("Da Autosalone Test", list[1].titolo);
            Assert.Equal("Tel. 0434 111", list[1].sottotitolo);
            Assert.Equal("", list[1].note);
            Assert.Equal("Porte aperte a pordenone", list[0].titolo);
            // A retailer keeps only the banners marked nazionale.
            Assert.Equal(new[] { "gamma" }, retailer.Banners.GetBanners().Select(b => b.name));

            var noLink = NewSite();
            noLink.Write("banners/1001", new[] { new { sortOrder = 1, nazionale = true, name = "solo-testo", linkUrl = (string)null, titolo = "{dealername}", sottotitolo = "", testoCTA = "", note = "" } });
            // A null link does not stop the other fields from being filled.
            Assert.Equal("Autosalone Test", noLink.Banners.GetBanners().Single().titolo);
        }

        [Fact]
        public void News_NationalAndDealer_WithPlaceholders()
        {
            var site = NewSite();
            site.Write("news", new[] { new { id = 10, urlName = "nuova-ford-puma" }, new { id = 11, urlName = "ford-kuga" } });
            site.Write("news-dealer/1001", new[] { new { id = 20, urlName = "open-day-{citylink}" } });

            Assert.Equal(2, site.News.GetNews().Count);
            Assert.Equal("ford-kuga", site.News.GetANews(11).urlName);
            // GetANews looks only among the national news, so the dealer's id 20 gives null.
            Assert.Null(site.News.GetANews(20));
            // The dealer's urlName has its placeholder filled: open-day-{citylink} becomes
            // open-day-pordenone.
            Assert.Equal("open-day-pordenone", site.News.GetNewsDealer().Single().urlName);
            Assert.Equal("open-day-pordenone", site.News.GetANewsDealer(20).urlName);
            // National news is cached under NEWS_0_ followed by the tenant ID, dealer news under
            // NEWSDEALER_ followed by the ID.
            Assert.NotNull(site.Cache.Get<IList<newsDto>>("NEWS_0_1001"));
            Assert.NotNull(site.Cache.Get<IList<newsDto>>("NEWSDEALER_1001"));
        }

        [Fact]
        public void Offers_SortedOneOfferByIdKeyNameAndDealerOffers_RetailerHasNoDealerOffers()
        {
            var dealerOffers = new { categorie = new object[0], promozioni = new[] { Promo(50, Guid.Empty, 1, true, "tagliando-a-{citylink}") } };
            var site = NewSite();
            site.Write("offers", NationalOffers());
            site.Write("offers-dealer/1001", dealerOffers);
            var retailer = NewSite(retailer: true);
            retailer.Write("offers", NationalOffers());
            retailer.Write("offers-dealer/1001", dealerOffers);

            // Sorted by sortOrder: offer 2 (1), offer 1 (2), offer 3 (3).
            Assert.Equal(new[] { 2, 1, 3 }, site.Offers.GetOffers().promozioni.Select(p => p.id));
            Assert.Equal("Promo furgoni", site.Offers.GetOffer(3).Category.name);
            Assert.Equal(1, site.Offers.GetOffer(new Guid(1, 0, 0, new byte[8])).Offer.id);
            // A name with spaces and capitals still finds the urlName kuga-plug-in.
            Assert.Equal(2, site.Offers.GetOffer("Kuga Plug In").Offer.id);
            Assert.Null(site.Offers.GetOffer(9));
            Assert.Equal("tagliando-a-pordenone", site.Offers.GetOfferDealer(50).Offer.urlName);
            // The dealer offer's idCategoria of Guid.Empty matches no category, so Category is
            // null.
            Assert.Null(site.Offers.GetOfferDealer(50).Category);
            Assert.Equal(3, retailer.Offers.GetOffers().promozioni.Count);
            // A retailer still gets the national offers but no dealer offers.
            Assert.Empty(retailer.Offers.GetOffersDealer().promozioni);
        }

        [Fact]
        public void Pages_ChiSiamoHomeAndFordService_FetchedAndCached()
        {
            var site = NewSite();
            site.Write("chi-siamo/1001", new { titolo = "{dealername}" });
            site.Write("home/1001", new { titolo = "{city}" });
            site.Write("ford-service", new { titolo = "Ford Service" });

            Assert.NotNull(site.Pages.GetChiSiamo());
            Assert.NotNull(site.Pages.GetHome());
            Assert.NotNull(site.Pages.GetFordService());
            Assert.NotNull(site.Cache.Get<chisiamoDto>("CHISIAMO_1001"));
            Assert.NotNull(site.Cache.Get<HomeDto>("HOME_1001"));
            // The national Ford Service page has a 0 in its key, as the national news and offers
            // do.
            Assert.NotNull(site.Cache.Get<fordserviceDto>("FORDSERVICE_0_1001"));
        }

        [Fact]
        public void Landings_ListAndByUrlName_NullListsBecomeEmpty()
        {
            var site = NewSite();
            site.Write("landings/1001", new object[]
            {
                new { urlName = "Porte-Aperte", slider = (object)null, typeStock = new[] { "nuovo" }, sezioniNested = (object)null, modelliCollegati = (object)null },
                new { urlName = "km0-{citylink}", slider = new object[0], typeStock = new string[0], sezioniNested = new object[0], modelliCollegati = new[] { "puma" } }
            });

            Assert.Equal(2, site.Landings.GetLandings().Count);
            var landing = site.Landings.GetLandingByUrlName("porte-aperte");
            // A null slider, null nested sections and null linked models read back as empty lists.
            Assert.Empty(landing.slider);
            Assert.Empty(landing.sezioniNested);
            Assert.Empty(landing.modelliCollegati);
            Assert.Equal(new[] { "nuovo" }, landing.typeStock);
            // The lookup ignores case and matches the urlName after its placeholder is filled, so
            // km0-{citylink} is found as KM0-Pordenone.
            Assert.Equal(new[] { "puma" }, site.Landings.GetLandingByUrlName("KM0-Pordenone").modelliCollegati);
            Assert.Null(site.Landings.GetLandingByUrlName("nessuna"));
        }

        [Fact]
        public void StockData_DealerPolicies()
        {
            var site = NewSite();
            // Written raw, so the field names and date strings are served exactly as given.
            site.Write("stock-data/1001", "{\"Vehicles\":[{\"vehicle\":{\"UID\":123,\"RetailPrice\":20000,\"PrezzoOptional\":500,\"firstSale\":1000,\"extrasale\":0,"
                + "\"firstSalelbl\":\"Sconto\",\"DurataRata\":36,\"tan\":4.95},\"pubblica\":true,\"dataPub\":\"2026-01-01T00:00:00\",\"finePub\":\"2027-01-01T00:00:00\","
                + "\"isOffer\":true,\"descrizioneOfferta\":\"Pronta consegna\"}],\"VehiclesUsed\":[],\"DisableCarline\":[\"Focus RS\"],\"DisableVehicles\":[456]}");

            var stock = site.StockData.GetStockData();
            var single = stock.Vehicles.Single();
            Assert.Equal(123, single.vehicle.UID);
            Assert.Equal(20000, single.vehicle.RetailPrice);
            Assert.Equal(36, single.vehicle.DurataRata);
            Assert.Equal(4.95, single.vehicle.tan);
            Assert.Equal(new DateTime(2027, 1, 1), single.finePub);
            Assert.True(single.isOffer);
            Assert.Empty(stock.VehiclesUsed);
            Assert.Equal(new[] { "Focus RS" }, stock.DisableCarline);
            Assert.Equal(new long[] { 456 }, stock.DisableVehicles);
            // A list missing from the answer stays null rather than empty.
            Assert.Null(stock.DisableVehiclesUsed);
            // The cache holds the very object that was returned.
            Assert.Same(stock, site.Cache.Get<GestioneStock>("VEHICLESTOCKDATA_1001"));
        }

        // ---- the rules the jobs rest on ----

        [Theory]
        [InlineData("1001", "pordenone", "pordenone", "Pordenone e Udine", "Udine e Trieste")]
        [InlineData("20114", "pordenone", "pordenone", "Pordenone, Udine, Trieste e Gorizia", "Pordenone, Trieste e Gorizia")]
        [InlineData("20151", "pordenone", "pordenone", "Pordenone, Udine e Trieste", "Udine e Trieste")]
        [InlineData("20184", "Sacile", "sacile", "Sacile, Pordenone, Udine e Trieste", "Pordenone e Udine e Trieste")]
        [InlineData("20175", "pordenone", "pordenone", "Pordenone", "Udine e Trieste")]
        public void Placeholders_PerTenantBranch(string tenantId, string seo, string cityLink, string city, string withoutPrimary)
        {
            // Each row pairs a tenant ID with the texts expected for it. The rows differ by tenant
            // ID, and one also by SEO segment, which {citylink} gives lower-cased (Sacile becomes
            // sacile).
            var site = NewSite(tenantId, seo: seo);
            // All six placeholders go through one call, separated by bars, and are checked in one
            // comparison.
            var text = new BaseService(site.Company, site.Tenant)
                .ReplacePlaceHolders("{dealername}|{citylink}|{city}|{citieswithoutprimary}|{telVendita}|{telAssistenza}");

            Assert.Equal($"Autosalone Test|{cityLink}|{city}|{withoutPrimary}|0434 111|0434 222", text);
        }

        [Fact]
        public void Offices_TypeAndRelativeUrlFromLabels_ReadByAFreshServiceFromTheCache()
        {
            var site = NewSite();
            site.Write("offices/1001", TypedOffices());
            // Loading through site.Offices fills the shared cache, and the fresh service is then
            // expected to answer from it.
            site.Offices.GetOffices();
            var fresh = site.NewOfficeService();

            var general = fresh.GetOfficeInfos(1);
            Assert.Equal(OfficeType.Tutti, general.Type);
            // The URL is the parent path, the urlName, a hyphen and the id: sede-pn with id 1
            // under /dove-siamo gives /dove-siamo/sede-pn-1.
            Assert.Equal("/dove-siamo/sede-pn-1", general.RelativeUrl);
            Assert.Equal("/dove-siamo", general.ParentRelativeUrl);
            Assert.Equal(OfficeType.Officina, fresh.GetOfficeInfos(2).Type);
            Assert.Equal("/altre-sedi/officine/officina-sacile-2", fresh.GetOfficeInfos(2).RelativeUrl);
            Assert.Equal("/altre-sedi/officine", fresh.GetOfficeInfos(2).ParentRelativeUrl);
            Assert.Equal("/altre-sedi/carrozzerie/carrozzeria-pn-3", fresh.GetOfficeInfos(3).RelativeUrl);
            Assert.Equal("/altre-sedi/quicklane/quick-ud-4", fresh.GetOfficeInfos(4).RelativeUrl);
            Assert.Equal("/altre-sedi/rivenditori/rivenditore-ts-5", fresh.GetOfficeInfos(5).RelativeUrl);
            // Labelled officina rivenditore, office 6 is typed Officina, not Rivenditore.
            Assert.Equal(OfficeType.Officina, fresh.GetOfficeInfos(6).Type);
            // An unknown id yields an empty URL, not null.
            Assert.Equal("", fresh.GetOfficeInfos(99).RelativeUrl);
            // Two officine (2 and 6), one rivenditore (5) and one Tutti (the main office).
            Assert.Equal(2, fresh.GetOfficeInfosCount(OfficeType.Officina));
            Assert.Equal(1, site.NewOfficeService().GetOfficeInfosCount(OfficeType.Rivenditore));
            Assert.Equal(1, site.NewOfficeService().GetOfficeInfosCount(OfficeType.Tutti));
        }

        [Fact]
        public void Offices_OfficialAndUnofficialByType()
        {
            var site = NewSite();
            site.Write("offices/1001", TypedOffices());

            Assert.Equal(new[] { 1 }, site.Offices.GetOfficialOffices().Select(s => s.id));
            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, site.Offices.GetUnOfficialOffices().Select(s => s.id));
            // Filtering by type reads the labels, and offices 2 and 6 are officine.
            Assert.Equal(new[] { 2, 6 }, site.Offices.GetUnOfficialOffices(OfficeType.Officina).Select(s => s.id));
            Assert.Equal(new[] { 3 }, site.NewOfficeService().GetUnOfficialOffices(OfficeType.Carrozzeria).Select(s => s.id));
            Assert.Equal(new[] { 1 }, site.Offices.GetOfficialOfficesWithoutRetailer().Select(s => s.id));
            // With no linked tenants, the WithoutRetailer variants equal the plain ones. The
            // rivenditore office 5 stays, because these variants drop offices joined from a
            // retailer tenant, as the next test shows.
            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, site.Offices.GetUnOfficialOfficesWithoutRetailer().Select(s => s.id));

            var none = NewSite();
            none.Write("offices/1001", new { maps = new object[0], sedi = new[] { Sede(1, "sede", false) } });
            // A site with no official office gives an empty list, not null, and so does a type
            // that no office carries.
            Assert.Empty(none.Offices.GetOfficialOffices());
            Assert.Empty(none.Offices.GetUnOfficialOffices(OfficeType.Officina));
        }

        [Fact]
        public void Offices_LinkedRetailersJoinTheDealer_AndTheParentsJoinTheRetailer()
        {
            var dealer = new Tenant { ID = "7007", Name = "Concessionario", Enabled = true };
            // The retailer asks both for its offices to be shown in the parent's list and for the
            // parent's offices to be shown in its own.
            var retailer = new Tenant { ID = "7008", Name = "Rivenditore", Enabled = true,
                Retailer = new Retailer { HasParent = true, ParentID = "7007", ShowRetailerOfficesInParentContainer = true, ShowParentOffices = true } };
            var site = new CarSite(_api, dealer);
            site.Write("offices/7007", new { maps = new object[0], sedi = new[] { Sede(1, "sede-pn", true), Sede(2, "officina-pn", false, "officina") } });
            site.Write("offices/7008", new { maps = new object[0], sedi = new[] { Sede(8, "salone-ts", false) } });
            // IOptionsSnapshot is scoped, so it is taken from a scope. The services see both
            // tenants through it.
            var tenants = new ServiceCollection().Configure<MultitenancyOptions>(o => o.Tenants = new Collection<Tenant> { dealer, retailer })
                .BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IOptionsSnapshot<MultitenancyOptions>>();

            var offices = new OfficeService(site.Options, site.Cache, dealer, NullLogger<OfficeService>.Instance, tenants);
            // The dealer's offices come first, then the retailer's office 8.
            Assert.Equal(new[] { 1, 2, 8 }, offices.GetOffices().sedi.Select(s => s.id));
            // Office 8 has no label and is still typed Rivenditore, because it comes from the
            // retailer tenant.
            Assert.Equal(OfficeType.Rivenditore, offices.GetOfficeInfos(8).Type);
            Assert.Equal("/altre-sedi/rivenditori/salone-ts-8", offices.GetOfficeInfos(8).RelativeUrl);
            Assert.Equal(new[] { 2, 8 }, offices.GetUnOfficialOffices().Select(s => s.id));
            // The WithoutRetailer variants drop the joined office 8 but keep the dealer's own
            // officina 2.
            Assert.Equal(new[] { 2 }, offices.GetUnOfficialOfficesWithoutRetailer().Select(s => s.id));
            Assert.Equal(new[] { 1 }, offices.GetOfficialOfficesWithoutRetailer().Select(s => s.id));

            // A cache of its own, so nothing the dealer's service stored is read back.
            var retailerOffices = new OfficeService(site.Options, BasicsTests.NewCache(), retailer, NullLogger<OfficeService>.Instance, tenants);
            // For the retailer, its own office comes first, then the parent's.
            Assert.Equal(new[] { 8, 1, 2 }, retailerOffices.GetOffices().sedi.Select(s => s.id));
        }

        [Fact]
        public void IsDealerOpenNow_TodaysHoursOfTheMainSalesOffice_OrASpecialDay()
        {
            DayOfWeek today = DateTime.Now.DayOfWeek;
            // Each case writes a new site, so no case reads offices cached by another.
            bool OpenNow(params object[] sedi)
            {
                var site = NewSite();
                site.Write("offices/1001", new { maps = new object[0], sedi });
                return site.Offices.IsDealerOpenNow();
            }

            Assert.True(OpenNow(Sede(1, "sede", true, principale: true, reparti: new[] { Vendita(d => d == today) })));
            Assert.False(OpenNow(Sede(1, "sede", true, principale: true, reparti: new[] { Vendita(d => d != today) })));
            // Only the main offices count.
            Assert.False(OpenNow(Sede(1, "sede", true, principale: true, reparti: new[] { Vendita(d => false) }),
                                 Sede(2, "altra", true, reparti: new[] { Vendita(d => true) })));
            // A special day of today opens a closed week; one of another day does not.
            Assert.True(OpenNow(Sede(1, "sede", true, principale: true, reparti: new[] { Vendita(d => false, DateTime.Today) })));
            // A special day set for tomorrow leaves today closed.
            Assert.False(OpenNow(Sede(1, "sede", true, principale: true, reparti: new[] { Vendita(d => false, DateTime.Today.AddDays(1)) })));
            // A closing day of today closes an open week.
            Assert.False(OpenNow(Sede(1, "sede", true, principale: true, reparti: new[] { Vendita(d => true, DateTime.Today, openOnSpecialDay: false) })));
        }

        [Fact]
        public void Offers_ByCategory_LinkedPromoOrIdCategoria_AndCategoriesWithOffers()
        {
            var site = NewSite();
            site.Write("offers", NationalOffers());

            var byLinked = site.Offers.GetOffersByCategory("promo-furgoni");
            // Linked promos come in the order of LinkedPromo (3 then 1), not by sortOrder, and the
            // result holds only the chosen category.
            Assert.Equal(new[] { 3, 1 }, byLinked.promozioni.Select(p => p.id));
            Assert.Equal(CatVans, byLinked.categorie.Single().key);
            // Without links, the result is the offers whose idCategoria is the category's key, by
            // sortOrder (offer 2 has 1, offer 1 has 2). The name matches despite its case and the
            // space.
            Assert.Equal(new[] { 2, 1 }, site.Offers.GetOffersByCategory("Promo Auto").promozioni.Select(p => p.id));
            // A category with no offer gives null, as an unknown category does.
            Assert.Null(site.Offers.GetOffersByCategory("promo-vuota"));
            Assert.Null(site.Offers.GetOffersByCategory("nessuna"));
            Assert.Equal(new[] { "promo-auto", "promo-furgoni" }, site.Offers.GetOffersCategories().Select(c => c.urlName));

            // Categories without linked promos, a promo of an unknown category, a promo without models.
            var noLinks = NewSite();
            // ModelsAPI is pointed at this site's models file, derived from CompanyAPI. It is set
            // on the shared options value before ModelService is built below.
            noLinks.Options.Value.ModelsAPI = noLinks.Options.Value.CompanyAPI.Replace("/company/", "/models");
            noLinks.Write("models", new[] { new { id = 1, key = CatAuto, name = "Puma", urlTipologiaModello = "auto" } });
            // The categories lack LinkedPromo, offer 2 names an unknown category, offer 3 has a
            // null modello, and offer 4 links the model through its key.
            noLinks.Write("offers", new
            {
                categorie = new[] { new { key = CatAuto, urlName = "promo-auto", name = "Promo auto" }, new { key = CatEmpty, urlName = "promo-vuota", name = "Promo vuota" } },
                promozioni = new object[] { Promo(1, CatAuto, 1, true, "puma"), Promo(2, CatVans, 2, true, "transit"),
                                            new { id = 3, idCategoria = CatAuto, sortOrder = 3, urlName = "tagliando", modello = (object)null },
                                            new { id = 4, idCategoria = CatAuto, sortOrder = 4, urlName = "puma-promo", modello = new[] { new { key = CatAuto } } } }
            });
            // Promo vuota has no offer and is left out.
            Assert.Equal(new[] { "promo-auto" }, noLinks.Offers.GetOffersCategories().Select(c => c.urlName));
            // An offer of an unknown category keeps its place with a null Category.
            Assert.Equal(new[] { "Promo auto", null }, noLinks.Offers.GetFeaturedOffers(2).Select(o => o.Category?.name));
            var models = new ModelService(noLinks.Options, noLinks.Cache, noLinks.Company, noLinks.Offers, null, noLinks.Offices, noLinks.Tenant, NullLogger<ModelService>.Instance);
            // Only offer 4, whose modello key equals the model's key, is linked. Offer 1 belongs
            // to that category, but its modello list is empty.
            Assert.Equal(new[] { "puma-promo" }, models.GetLinkedPromos(models.GetModels().Single()).Select(o => o.Offer.urlName));
        }

        [Fact]
        public void Offers_Featured_InHomeFirst_ToppedUpToTheLimit()
        {
            var few = NewSite();
            few.Write("offers", NationalOffers());
            var featured = few.Offers.GetFeaturedOffers(2);
            // Offer 1 is the only one in home, so it leads. Offer 2, with the lowest sortOrder of
            // the rest, tops the list up to two.
            Assert.Equal(new[] { 1, 2 }, featured.Select(o => o.Offer.id));
            Assert.Equal(new[] { "Promo auto", "Promo auto" }, featured.Select(o => o.Category.name));
            // Without a limit, all three come back.
            Assert.Equal(new[] { 1, 2, 3 }, few.Offers.GetFeaturedOffers().Select(o => o.Offer.id));

            var many = NewSite();
            many.Write("offers", new
            {
                categorie = new[] { new { key = CatAuto, urlName = "promo-auto", name = "Promo auto", LinkedPromo = new Guid[0] } },
                promozioni = Enumerable.Range(1, 6).Select(i => Promo(i, CatAuto, i, i <= 5, "promo-" + i)).ToArray()
            });
            many.Write("offers-dealer/1001", new { categorie = new object[0], promozioni = new[] { Promo(7, Guid.Empty, 2, false, "b"), Promo(8, Guid.Empty, 1, true, "a") } });
            // Six come back by default, so the default limit is at least six.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, many.Offers.GetFeaturedOffers().Select(o => o.Offer.id));
            // A limit of five takes the five in-home offers.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, many.Offers.GetFeaturedOffers(5).Select(o => o.Offer.id));
            var dealer = many.Offers.GetFeaturedDealerOffers();
            // Offer 8, in home with sortOrder 1, comes before offer 7, and their Guid.Empty
            // category gives a null Category.
            Assert.Equal(new[] { 8, 7 }, dealer.Select(o => o.Offer.id));
            Assert.All(dealer, o => Assert.Null(o.Category));
        }

        [Fact]
        public void NewsAndOffers_NameChecksAndMustRedirect()
        {
            var site = NewSite();
            site.Write("news", new[] { new { id = 10, urlName = "nuova-ford-puma" } });
            site.Write("news-dealer/1001", new[] { new { id = 20, urlName = "open-day-pordenone" } });
            site.Write("offers", NationalOffers());
            site.Write("offers-dealer/1001", new { categorie = new object[0], promozioni = new[] { Promo(50, Guid.Empty, 1, true, "tagliando-estate") } });

            // Name checks ignore case, read spaces as hyphens and look only among their own kind,
            // so the dealer's news is not a valid national name.
            Assert.True(site.News.IsNewsNameValid("Nuova Ford Puma"));
            Assert.False(site.News.IsNewsNameValid("open-day-pordenone"));
            Assert.True(site.News.IsNewsNameDealerValid("open-day-pordenone"));
            // Must redirect means the name matches only once hyphens are dropped. The exact
            // urlName, or an unknown name, gives false.
            Assert.True(site.News.IsNewsNameValidButMustRedirect("opendaypordenone"));
            Assert.False(site.News.IsNewsNameValidButMustRedirect("open-day-pordenone"));

            Assert.True(site.Offers.IsPromoNameValid("puma-da-199-euro"));
            Assert.False(site.Offers.IsPromoNameValid("tagliando-estate"));
            Assert.True(site.Offers.IsPromoNameValidButMustRedirect("pumada199euro"));
            Assert.False(site.Offers.IsPromoNameValidButMustRedirect("puma-da-199-euro"));
            Assert.False(site.Offers.IsPromoNameValidButMustRedirect("nessuna"));
            Assert.True(site.Offers.IsPromoNameDealerValid("Tagliando Estate"));
            Assert.True(site.Offers.IsPromoNameDealerValidButMustRedirect("tagliandoestate"));
            Assert.False(site.Offers.IsPromoNameDealerValidButMustRedirect("tagliando-estate"));
            Assert.True(site.Offers.IsCategoryNameValid("promo-furgoni"));
            // A category with no offer is not a valid name.
            Assert.False(site.Offers.IsCategoryNameValid("promo-vuota"));
        }

        [Theory]
        [InlineData("17900", new[] { "hero", "euro3" })]
        [InlineData("", new[] { "hero", "EURO4" })]
        [InlineData("12345", new[] { "hero" })]
        public void Banners_Euro3AndEuro4_ByIdFord(string idFord, string[] expected)
        {
            // The IdFord decides which of the euro3 and EURO4 banners stay. Per the rows, 17900
            // keeps euro3 only, an empty IdFord keeps EURO4 only, and 12345 drops both.
            var site = NewSite(idFord: idFord);
            site.Write("banners/1001", new[] { "hero", "euro3", "EURO4" }.Select((name, i) =>
                new { sortOrder = i, nazionale = true, name, linkUrl = "/", titolo = "", sottotitolo = "", testoCTA = "", note = "" }));

            Assert.Equal(expected, site.Banners.GetBanners().Select(b => b.name));
        }

        [Fact]
        public void EmptyOrInvalidAnswer_EmptyResult_NotCached()
        {
            var site = NewSite();
            site.Write("company/1001", "");
            site.Write("offices/1001", "{ not json");
            site.Write("news", "[{\"id\":");
            site.Write("landings/1001", "<html></html>");

            // An empty answer still gives a company object, with its fields null.
            Assert.Null(site.Company.GetCompany().telVendita);
            // Broken JSON gives empty lists, as do the answers this test never writes (banners,
            // dealer news, offers). Home is still an object, and the stock's Vehicles is null.
            Assert.Empty(site.Offices.GetOffices().sedi);
            Assert.Empty(site.Banners.GetBanners());
            Assert.Empty(site.News.GetNews());
            Assert.Empty(site.News.GetNewsDealer());
            Assert.Empty(site.Offers.GetOffers().promozioni);
            Assert.Empty(site.Offers.GetOffersDealer().categorie);
            Assert.Empty(site.Landings.GetLandings());
            Assert.NotNull(site.Pages.GetHome());
            Assert.Null(site.StockData.GetStockData().Vehicles);
            foreach (var key in new[] { "COMPANY_1001", "OFFICES_1001", "BANNERS_1001", "NEWS_0_1001", "NEWSDEALER_1001", "OFFERS_0_1001",
                                        "OFFERSDEALER_1001", "LANDINGS_1001", "HOME_1001", "VEHICLESTOCKDATA_1001" })
            {
                // None of these keys holds an entry after a failed answer.
                Assert.Null(site.Cache.Get<object>(key));
            }

            // Not cached: the next call asks the content API again.
            site.Write("news", new[] { new { id = 10, urlName = "nuova-ford-puma" } });
            Assert.Equal(10, site.News.GetNews().Single().id);
        }
    }
}
