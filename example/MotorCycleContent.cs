/*
 * Runs the motorcycle content services against the ContentApiServer, with every endpoint under the
 * /moto/ path of its base URL. MotorCycleOfficeService is built before MotorCycleCompanyService,
 * which takes it. The team, banner, news, offer, page and landing services take only options,
 * cache, tenant and a null logger. Each service is called and its results are written as one
 * console line.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Stubs;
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

namespace Zalrador.Example
{
    public static partial class Program
    {
        // Motorcycle-site content (jobs T1-T8): a motorcycle-site tenant whose content the content-API stand-in
        // serves from example/content/moto/.
        static partial void MotorCycleContent(ICacheHandler cache)
        {
            // The server stays up until the method returns, and every call below depends on it.
            using var api = ContentApiServer.Start(Path.Combine(AppContext.BaseDirectory, "content"));
            // moto ends with a slash, so each endpoint below adds its segment without a leading
            // slash.
            string moto = api.BaseUrl + "/moto/";
            var options = Options.Create(new DataProvidersOptions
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
            // This tenant has no Retailer, and its province and city are written in lower case.
            var tenant = new Tenant
            {
                ID = "2001", IdFord = "T2001", Name = "Moto Esempio", UrlProvinceSegment = "udine",
                Provinces = new[] { "udine" }, Cities = new[] { "tavagnacco" }
            };

            var offices = new MotorCycleOfficeService(options, cache, tenant, NullLogger<MotorCycleOfficeService>.Instance);
            var company = new MotorCycleCompanyService(options, cache, tenant, offices, NullLogger<MotorCycleCompanyService>.Instance);
            Console.WriteLine($"moto company: {company.GetCompany().companyCity}, form e-mail {company.GetEmailForm()}, locations {string.Join(", ", company.GetAllLocations())}");
            // The detail for office 11 is dereferenced directly, so it has to exist in the
            // content.
            Console.WriteLine($"moto offices: main {offices.GetSedePrincipale().officeCity}, plates {string.Join(", ", offices.GetAllTarga())}, detail 11 {offices.GetOfficeDetail(11).officeCity}");

            var teams = new MotorCycleTeamService(options, cache, tenant, NullLogger<MotorCycleTeamService>.Instance);
            Console.WriteLine($"moto team: {teams.GetTeams().members.Count} members");

            var banners = new MotorCycleBannerService(options, cache, tenant, NullLogger<MotorCycleBannerService>.Instance);
            // Only the sort-order field of each banner is printed, in the order GetBanners returns
            // them.
            Console.WriteLine($"moto banners (sort order): {string.Join(", ", banners.GetBanners().Select(b => b.node_sortOrder))}");

            var news = new MotorCycleNewsService(options, cache, tenant, NullLogger<MotorCycleNewsService>.Instance);
            // Only the Eventi list of the news result is printed. Dealer news 21 is dereferenced
            // directly.
            Console.WriteLine($"moto news: {string.Join(", ", news.GetNews().Eventi.Select(e => e.node_url))}; dealer 21 {news.GetANewsDealer(21).node_url}; 'salone-eicma' valid {news.IsNewsNameValid("salone-eicma")}");

            var offers = new MotorCycleOfferService(options, cache, tenant, NullLogger<MotorCycleOfferService>.Instance);
            // The offer categories are joined as returned. The featured call receives 2, and the
            // category lookup uses "finanziamento".
            Console.WriteLine($"moto offers: categories {string.Join(", ", offers.GetOffersCategories())}; featured {string.Join(", ", offers.GetFeaturedOffers(2).Select(o => o.node_url))}; 'finanziamento' {string.Join(", ", offers.GetOffersByCategory("finanziamento").Select(o => o.node_url))}");

            var pages = new MotorCyclePagesService(options, cache, tenant, NullLogger<MotorCyclePagesService>.Instance);
            Console.WriteLine($"moto chi siamo: {(pages.GetChiSiamo() != null ? "loaded" : "missing")}");

            var landings = new MotorCycleLandingService(options, cache, tenant, NullLogger<MotorCycleLandingService>.Instance);
            // The URL name is passed with mixed case, "Porte-Aperte", unlike the lower-case name
            // on the car site.
            var landing = landings.GetLandingByUrlName("Porte-Aperte");
            Console.WriteLine($"moto landing: {landing.node_url}, {landing.lpSections.Count} sections, {landing.lpGallery.Count} images (of {landings.GetLandings().Count} landings)");
        }
    }
}
