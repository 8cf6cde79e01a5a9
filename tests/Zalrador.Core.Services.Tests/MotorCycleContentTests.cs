/*
 * Tests the motorcycle content services by writing JSON files into the fixture's folder and
 * pointing each service's endpoint option at the fixture server's URL for that folder. Each test
 * instance gets a random site segment, so the files one test writes sit in their own subfolder.
 * The tenant ID 2001 names the per-tenant files, while national news and offers are written
 * without it. A test writes its files before the first service call, because valid answers are
 * expected to be cached (the ChiSiamo test reads one back by cache key), while empty or invalid
 * answers are expected not to be.
 */
using System;
using System.IO;
using System.Linq;
using dratatro.umbraco.ModelsStandard.Chi_siamo;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.Banners;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Landings;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.News;
using Zalrador.Core.Services.Offers;
using Zalrador.Core.Services.Offices;
using Zalrador.Core.Services.Pages;

namespace Zalrador.Core.Services.Tests
{
    /// <summary>
    /// One instance is created per test, so `_site` and the service instances are new for each
    /// test, while the fixture is shared across the class.
    /// </summary>
    public class MotorCycleContentTests : IClassFixture<ContentApiFixture>
    {
        private readonly ContentApiFixture _fixture;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the value can be used as both a
        /// folder name and a URL segment.
        /// </summary>
        private readonly string _site = Guid.NewGuid().ToString("N");
        private readonly ICacheHandler _cache = BasicsTests.NewCache();
        private readonly IOptions<DataProvidersOptions> _options;
        /// <summary>
        /// The blank entry in `Cities` is expected to be dropped from the company's location lists,
        /// and "tavagnacco" is expected to come back title-cased as "Tavagnacco".
        /// </summary>
        private readonly Tenant _tenant = new Tenant
        {
            ID = "2001", IdFord = "T2001", Name = "Moto Test", UrlProvinceSegment = "udine",
            Provinces = new[] { "udine" }, Cities = new[] { "tavagnacco", " " }
        };

        public MotorCycleContentTests(ContentApiFixture fixture)
        {
            _fixture = fixture;
            // All endpoint options share this prefix, so `Write` must build the matching path
            // under the fixture folder (site, then "moto").
            string moto = fixture.Server.BaseUrl + "/" + _site + "/moto/";
            _options = Options.Create(new DataProvidersOptions
            {
                MotorCycleCompanyAPI = moto + "company/",
                MotorCycleOfficeAPI = moto + "offices/",
                MotorCycleTeamsAPI = moto + "teams/",
                MotorCycleBannersAPI = moto + "banners/",
                MotorCycleNewsAPI = moto + "news/",
                MotorCycleNewsDealerAPI = moto + "newsdealer/",
                MotorCycleOffersAPI = moto + "offers/",
                MotorCycleOffersDealerAPI = moto + "offersdealer/",
                MotorCycleChiSiamoAPI = moto + "chisiamo/",
                MotorCycleLandingsAPI = moto + "landings/"
            });
        }

        /// <summary>Writes a content file (single quotes stand for double quotes) served at /moto/{path}.</summary>
        private void Write(string path, string json)
        {
            string file = Path.Combine(_fixture.Folder, _site, "moto", path + ".json");
            // Subfolders such as "company" or "offersdealer" do not exist in a new site folder, so
            // the directory is created before writing.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Every single quote becomes a double quote, so test JSON cannot contain a literal
            // apostrophe.
            File.WriteAllText(file, json.Replace('\'', '"'));
        }

        private static string Promo(int id, string url, int sort, string category, bool inHome)
        {
            // The doubled braces are literal braces in the interpolated string, and `inHome` is
            // lowercased because `bool.ToString` gives "True"/"False", which is not valid JSON.
            return $"{{'node_id':{id},'node_url':'{url}','node_sortOrder':{sort},'promoCategory':'{category}','inHome':{inHome.ToString().ToLower()},'promoEndDate':'2030-12-31T00:00:00','promoModel':''}}";
        }

        private MotorCycleOfficeService Offices() => new MotorCycleOfficeService(_options, _cache, _tenant, NullLogger<MotorCycleOfficeService>.Instance);
        private MotorCycleNewsService News() => new MotorCycleNewsService(_options, _cache, _tenant, NullLogger<MotorCycleNewsService>.Instance);
        private MotorCycleOfferService Offers() => new MotorCycleOfferService(_options, _cache, _tenant, NullLogger<MotorCycleOfferService>.Instance);
        private MotorCycleLandingService Landings() => new MotorCycleLandingService(_options, _cache, _tenant, NullLogger<MotorCycleLandingService>.Instance);

        /// <summary>
        /// The headquarters office is the middle entry, and nodes 11 and 12 differ only in the case
        /// of city and province, which checks case-insensitive de-duplication.
        /// </summary>
        private const string OfficesJson = "{'sedi':["
            + "{'node_id':11,'node_key':'6f1c2b1e-0d1a-4c55-9a51-2f1f0f0a0b11','officeCity':'Pordenone','officeProvince':'PN','officeIsHeadquarters':false},"
            + "{'node_id':10,'node_key':'6f1c2b1e-0d1a-4c55-9a51-2f1f0f0a0b10','officeCity':'Udine','officeProvince':'UD','officeIsHeadquarters':true},"
            + "{'node_id':12,'node_key':'6f1c2b1e-0d1a-4c55-9a51-2f1f0f0a0b12','officeCity':'PORDENONE','officeProvince':'pn','officeIsHeadquarters':false}]}";

        [Fact]
        public void Company_DataEmailLocationsAndSeoCity()
        {
            Write("company/2001", "{'companyCity':'Udine','companyBdcEmail':'bdc@moto.it'}");
            Write("offices/2001", OfficesJson);
            var company = new MotorCycleCompanyService(_options, _cache, _tenant, Offices(), NullLogger<MotorCycleCompanyService>.Instance);

            Assert.Equal("Udine", company.GetCompany().companyCity);
            Assert.Equal("bdc@moto.it", company.GetEmailForm());
            // Pordenone and PORDENONE from the offices collapse into one entry, Udine comes from
            // the offices, and Tavagnacco comes from the tenant's cities. The blank city is left
            // out.
            Assert.Equal(new[] { "Udine", "Pordenone", "Tavagnacco" }, company.GetAllLocations());
            Assert.Equal(company.GetAllLocations(), company.GetAllCities());
            // The settings-only list leaves out Pordenone, which appears only in office data, and
            // `IsCityValid` agrees with this list, as the two lines below show.
            Assert.Equal(new[] { "Udine", "Tavagnacco" }, company.GetAllCities(fetchOnlyFromSettings: true));
            // The expected value equals the tenant's `UrlProvinceSegment`.
            Assert.Equal("udine", company.GetSeoAddress());
            Assert.True(company.IsCityValid("Udine"));
            Assert.False(company.IsCityValid("Pordenone"));
        }

        [Fact]
        public void Offices_MainOfficeDetailByNodeIdCitiesAndPlates()
        {
            Write("offices/2001", OfficesJson);
            var offices = Offices();

            Assert.Equal(3, offices.GetOffices().sedi.Count);
            // Node 10 is the office flagged `officeIsHeadquarters`, even though it is not first in
            // the file.
            Assert.Equal(10, offices.GetSedePrincipale().node_id);
            Assert.Equal("PORDENONE", offices.GetOfficeDetail(12).officeCity);
            Assert.Equal(Guid.Parse("6f1c2b1e-0d1a-4c55-9a51-2f1f0f0a0b11"), offices.GetOfficeDetail(11).node_key);
            Assert.Null(offices.GetOfficeDetail(99));
            // The cities are expected to be lowercased, de-duplicated and sorted: Pordenone, Udine
            // and PORDENONE give "pordenone", "udine". The plates ("targa") in the next line
            // follow the same rule from PN, UD and pn.
            Assert.Equal(new[] { "pordenone", "udine" }, offices.GetAllCities());
            Assert.Equal(new[] { "pn", "ud" }, offices.GetAllTarga());
            Assert.True(offices.IsCityValid("udine"));
            Assert.False(offices.IsCityValid("trieste"));
        }

        [Fact]
        public void Team_Members()
        {
            Write("teams/2001", "{'members':[{},{}]}");
            var teams = new MotorCycleTeamService(_options, _cache, _tenant, NullLogger<MotorCycleTeamService>.Instance);
            Assert.Equal(2, teams.GetTeams().members.Count);
        }

        [Fact]
        public void Banners_SortedByNodeSortOrder()
        {
            Write("banners/2001", "[{'node_sortOrder':3},{'node_sortOrder':1},{'node_sortOrder':2}]");
            var banners = new MotorCycleBannerService(_options, _cache, _tenant, NullLogger<MotorCycleBannerService>.Instance);
            // The file order is 3, 1, 2, and the result must come back in ascending
            // `node_sortOrder`.
            Assert.Equal(new[] { 1, 2, 3 }, banners.GetBanners().Select(b => b.node_sortOrder));
        }

        [Fact]
        public void News_NationalAndDealerByNodeId()
        {
            Write("news", "{'Eventi':[{'node_id':1,'node_url':'nuova-speed-400'},{'node_id':2,'node_url':'salone-eicma'}]}");
            Write("newsdealer/2001", "{'Eventi':[{'node_id':21,'node_url':'open-day-udine'}]}");
            var news = News();

            Assert.Equal(2, news.GetNews().Eventi.Count);
            Assert.Equal("salone-eicma", news.GetANews(2).node_url);
            // Lookups by ID are separate for national and dealer news, so ID 21, which exists only
            // in the dealer file, is not found by `GetANews`.
            Assert.Null(news.GetANews(21));
            Assert.Equal("open-day-udine", news.GetANewsDealer(21).node_url);
            Assert.Null(news.GetANewsDealer(1));
        }

        [Fact]
        public void NameChecks_NewsInSeoFormPromosExact()
        {
            Write("news", "{'Eventi':[{'node_id':2,'node_url':'salone-eicma'}]}");
            Write("newsdealer/2001", "{'Eventi':[{'node_id':21,'node_url':'open-day-udine'}]}");
            Write("offers", "{'promozioni':[" + Promo(1, "tasso-zero", 1, "Finanziamento", true) + "]}");
            Write("offersdealer/2001", "{'promozioni':[" + Promo(31, "permuta-udine", 1, "Permuta", true) + "]}");
            var news = News();
            var offers = Offers();

            // News name checks match "Salone EICMA" against the URL "salone-eicma", so they ignore
            // case and treat a space like a hyphen. Promo name checks, below, need an exact match,
            // so "Tasso-Zero" fails.
            Assert.True(news.IsNewsNameValid("Salone EICMA"));
            Assert.False(news.IsNewsNameValid("open-day-udine"));
            Assert.True(news.IsNewsNameDealerValid("open-day-udine"));
            Assert.False(news.IsNewsNameDealerValid("salone-eicma"));

            Assert.True(offers.IsPromoNameValid("tasso-zero"));
            Assert.False(offers.IsPromoNameValid("Tasso-Zero"));
            Assert.False(offers.IsPromoNameValid("permuta-udine"));
            Assert.True(offers.IsPromoNameDealerValid("permuta-udine"));
        }

        [Fact]
        public void Offers_NationalAndDealerSortedByNodeId()
        {
            Write("offers", "{'promozioni':[" + Promo(1, "tasso-zero", 2, "Finanziamento", true) + "," + Promo(2, "kit-accessori", 1, "Accessori", false) + "]}");
            Write("offersdealer/2001", "{'promozioni':[" + Promo(31, "permuta-udine", 1, "Permuta", true) + "]}");
            var offers = Offers();

            // The expected order follows `node_sortOrder` (kit-accessori has sort 1, tasso-zero
            // has sort 2), not `node_id`, since node 1 comes second.
            Assert.Equal(new[] { "kit-accessori", "tasso-zero" }, offers.GetOffers().promozioni.Select(p => p.node_url));
            Assert.Equal("tasso-zero", offers.GetOffer(1).node_url);
            Assert.Null(offers.GetOffer(31));
            Assert.Equal("permuta-udine", offers.GetOfferDealer(31).node_url);
            Assert.Single(offers.GetOffersDealer().promozioni);
        }

        [Fact]
        public void Offers_ByCategoryAndCategoryListAcrossNationalAndDealer()
        {
            Write("offers", "{'promozioni':[" + Promo(1, "tasso-zero", 2, "Finanziamento", true) + "," + Promo(2, "kit-accessori", 1, "Accessori", false)
                + "," + Promo(3, "maxi-rata", 3, "finanziamento", false) + "]}");
            Write("offersdealer/2001", "{'promozioni':[" + Promo(31, "permuta-udine", 1, "Permuta", true) + "," + Promo(32, "rata-udine", 2, "Finanziamento", false) + "]}");
            var offers = Offers();

            // The category match ignores case, so "FINANZIAMENTO" finds both "Finanziamento" (sort
            // 2) and "finanziamento" (sort 3), in sort order. Dealer offers are excluded.
            Assert.Equal(new[] { "tasso-zero", "maxi-rata" }, offers.GetOffersByCategory("FINANZIAMENTO").Select(p => p.node_url));
            Assert.Equal(new[] { "rata-udine" }, offers.GetOffersDealerByCategory("finanziamento").Select(p => p.node_url));
            Assert.Empty(offers.GetOffersByCategory("Permuta"));
            // The category list is expected to have national categories in sort order followed by
            // dealer ones, with no de-duplication: "Finanziamento" appears twice and
            // "finanziamento" is kept separately.
            Assert.Equal(new[] { "Accessori", "Finanziamento", "finanziamento", "Permuta", "Finanziamento" }, offers.GetOffersCategories());
        }

        [Fact]
        public void Offers_FeaturedFirstThenToppedUpToMaxTake()
        {
            Write("offers", "{'promozioni':[" + Promo(1, "a", 1, "x", false) + "," + Promo(2, "b", 2, "x", true) + "," + Promo(3, "c", 3, "x", false)
                + "," + Promo(4, "d", 4, "x", true) + "," + Promo(5, "e", 5, "x", false) + "]}");
            Write("offersdealer/2001", "{'promozioni':[" + Promo(31, "f", 1, "x", false) + "," + Promo(32, "g", 2, "x", true) + "]}");
            var offers = Offers();

            // Featured (`inHome`) offers b and d come first in sort order, and the remaining slots
            // are filled with non-featured ones in sort order: a, then c. With a take of 4, e is
            // cut.
            Assert.Equal(new[] { "b", "d", "a", "c" }, offers.GetFeaturedOffers(4).Select(p => p.node_url));
            // With no argument, all five come back, so the default maximum is at least five.
            Assert.Equal(new[] { "b", "d", "a", "c", "e" }, offers.GetFeaturedOffers().Select(p => p.node_url));
            // A take of 2 is filled entirely by the two featured offers.
            Assert.Equal(new[] { "b", "d" }, offers.GetFeaturedOffers(2).Select(p => p.node_url));
            Assert.Equal(new[] { "g", "f" }, offers.GetFeaturedDealerOffers().Select(p => p.node_url));
        }

        [Fact]
        public void Pages_ChiSiamo()
        {
            Write("chisiamo/2001", "{'titolo':'Chi siamo'}");
            var pages = new MotorCyclePagesService(_options, _cache, _tenant, NullLogger<MotorCyclePagesService>.Instance);
            Assert.NotNull(pages.GetChiSiamo());
            // The DTO is expected under the key "MCCHISIAMO_2001", the prefix followed by the
            // tenant ID, and the same instance is returned on the second call.
            Assert.Same(pages.GetChiSiamo(), _cache.Get<ChiSiamoDto>("MCCHISIAMO_2001"));
        }

        [Fact]
        public void Landing_ByUrlNameIgnoringCase_NullListsMadeEmpty()
        {
            Write("landings/2001", "[{'node_url':'porte-aperte','lpSections':[{},{}],'lpGallery':['/1.jpg']},{'node_url':'test-ride','lpSections':null}]");
            var landings = Landings();

            Assert.Equal(2, landings.GetLandings().Count);
            // The lookup ignores case ("Porte-Aperte" finds "porte-aperte") but must match the
            // whole URL, since "porte" on the last line finds nothing.
            var open = landings.GetLandingByUrlName("Porte-Aperte");
            Assert.Equal(2, open.lpSections.Count);
            Assert.Single(open.lpGallery);
            var ride = landings.GetLandingByUrlName("test-ride");
            // A null `lpSections` and a missing `lpGallery` are both expected to come back as
            // empty lists rather than null.
            Assert.Empty(ride.lpSections);
            Assert.Empty(ride.lpGallery);
            Assert.Null(landings.GetLandingByUrlName("porte"));
        }

        [Fact]
        public void EmptyOrInvalidAnswer_GivesEmptyContent_NotCached()
        {
            // Offers gets malformed JSON and landings gets an empty body, while every other
            // endpoint has no file at all in this test's new site folder.
            Write("offers", "{'promozioni': [ not json");
            Write("landings/2001", "");
            var offers = Offers();
            var news = News();
            var offices = Offices();
            var landings = Landings();
            var company = new MotorCycleCompanyService(_options, _cache, _tenant, offices, NullLogger<MotorCycleCompanyService>.Instance);
            var pages = new MotorCyclePagesService(_options, _cache, _tenant, NullLogger<MotorCyclePagesService>.Instance);
            var teams = new MotorCycleTeamService(_options, _cache, _tenant, NullLogger<MotorCycleTeamService>.Instance);
            var banners = new MotorCycleBannerService(_options, _cache, _tenant, NullLogger<MotorCycleBannerService>.Instance);

            // Failed fetches are expected to give empty collections or empty objects rather than
            // null containers. `GetCompany` and `GetChiSiamo` still return objects, but with no
            // data.
            Assert.Empty(offers.GetOffers().promozioni);
            Assert.Empty(offers.GetOffersCategories());
            Assert.Null(offers.GetOffer(1));
            Assert.Empty(news.GetNews().Eventi);
            Assert.False(news.IsNewsNameDealerValid("x"));
            Assert.Empty(offices.GetOffices().sedi);
            Assert.Null(offices.GetSedePrincipale());
            Assert.Empty(landings.GetLandings());
            Assert.Null(landings.GetLandingByUrlName("x"));
            Assert.Null(company.GetCompany().companyBdcEmail);
            Assert.NotNull(pages.GetChiSiamo());
            Assert.Empty(teams.GetTeams().members);
            Assert.Empty(banners.GetBanners());

            // Writing valid files and calling the same instances again must return the new
            // content, which shows the earlier empty results were not cached.
            Write("offers", "{'promozioni':[" + Promo(1, "tasso-zero", 1, "Finanziamento", true) + "]}");
            Write("news", "{'Eventi':[{'node_id':1,'node_url':'evento'}]}");
            Assert.Equal("tasso-zero", offers.GetOffer(1).node_url);
            Assert.Single(news.GetNews().Eventi);
        }
    }
}
