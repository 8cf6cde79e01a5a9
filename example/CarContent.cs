/*
 * Runs the car-site content services against a ContentApiServer started on the content folder next
 * to the executable. Every endpoint in DataProvidersOptions is built from that server's base URL,
 * and all the services share one Tenant. CompanyService takes OfficeService, and CompanyService is
 * in turn passed to the banner, news, offer, page and landing services and to BaseService, so the
 * services are built in that order. Each section then calls one service and writes one console
 * line, using the cache the caller passed in.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Stubs;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services;
using Zalrador.Core.Services.Banners;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.Landings;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.News;
using Zalrador.Core.Services.Offers;
using Zalrador.Core.Services.Offices;
using Zalrador.Core.Services.Pages;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Example
{
    public static partial class Program
    {
        /// <summary>
        /// Car-site content: the content-API services of a car dealer's site, over the content folder example/content.
        /// </summary>
        static partial void CarContent(ICacheHandler cache)
        {
            Console.WriteLine("== Car-site content (content API)");
            // The using declaration keeps the server running until the method returns, so every
            // service call below has to stay inside this method. Basing the path on
            // AppContext.BaseDirectory makes it independent of the working directory.
            using var contentApi = ContentApiServer.Start(Path.Combine(AppContext.BaseDirectory, "content"));
            string baseUrl = contentApi.BaseUrl;
            // Most URLs end with a slash but NewsAPI, OffersAPI and FordServiceAPI do not; the
            // strings go to the services unchanged, so keep each ending exactly as written when
            // editing.
            var options = Options.Create(new DataProvidersOptions
            {
                CompanyAPI = baseUrl + "/company/",
                OfficeAPI = baseUrl + "/offices/",
                BannersAPI = baseUrl + "/banners/",
                NewsAPI = baseUrl + "/news",
                NewsDealerAPI = baseUrl + "/news-dealer/",
                OffersAPI = baseUrl + "/offers",
                OffersDealerAPI = baseUrl + "/offers-dealer/",
                ChiSiamoAPI = baseUrl + "/chi-siamo/",
                HomeAPI = baseUrl + "/home/",
                FordServiceAPI = baseUrl + "/ford-service",
                LandingsAPI = baseUrl + "/landings/",
                VehiclesStockDataAPI = baseUrl + "/stock-data/"
            });
            // This one tenant instance is shared by every service below, so changing its ID,
            // cities or Retailer flags changes the output of all sections at once.
            var tenant = new Tenant
            {
                ID = "1001",
                IdFord = "12345",
                Name = "Autosalone Esempio",
                Enabled = true,
                UrlProvinceSegment = "pordenone",
                Provinces = new[] { "Pordenone" },
                Cities = new[] { "Udine", "Sacile" },
                Retailer = new Retailer { HasParent = true, ParentID = "1000", ShowParentOffices = true }
            };

            // OfficeService depends on no other service here, and CompanyService on the next line
            // takes it, so it has to be created first.
            var offices = new OfficeService(options, cache, tenant, NullLogger<OfficeService>.Instance);
            var company = new CompanyService(options, cache, tenant, offices, NullLogger<CompanyService>.Instance);
            // From here on each content service receives the same company instance, so they all
            // read the same company and office data.
            var banners = new BannerService(options, cache, company, tenant, NullLogger<BannerService>.Instance);
            var news = new NewsService(options, cache, company, tenant, NullLogger<NewsService>.Instance);
            var offers = new OfferService(options, cache, company, tenant, NullLogger<OfferService>.Instance);
            var pages = new PagesService(options, cache, company, tenant, NullLogger<PagesService>.Instance);
            var landings = new LandingService(options, cache, company, tenant, NullLogger<LandingService>.Instance);
            // VehiclesStockDataService takes no company service, only options, cache and tenant.
            var stockData = new VehiclesStockDataService(options, cache, tenant, NullLogger<VehiclesStockDataService>.Instance);
            // This BaseService instance is used only for ReplacePlaceHolders in the C9 section.
            var placeholders = new BaseService(company, tenant);

            // C1 company
            Console.WriteLine($"company: sales {company.GetCompany().telVendita}, cities {string.Join(", ", company.GetAllCities())}, "
                + $"locations {string.Join(", ", company.GetAllLocations())}, city 'Pordenone' valid: {company.IsCityValid("Pordenone")}, "
                + $"trade-in: {company.HasTradeInEnabled(out string provider)} ({provider})");
            // C2 offices
            var workshop = offices.GetUnOfficialOffices(OfficeType.Officina).First();
            // workshop comes from First() above, which throws InvalidOperationException if the
            // content has no unofficial office of type Officina. That exception would end the
            // whole method. Its id is then passed to GetOfficeInfos.
            Console.WriteLine($"offices: {offices.GetOffices().sedi.Count}, official {offices.GetOfficialOffices().Count}, main '{offices.GetSedePrincipale().urlName}', "
                + $"workshop {offices.GetOfficeInfos(workshop.id).RelativeUrl}, workshops {offices.GetOfficeInfosCount(OfficeType.Officina)}, "
                + $"plates {string.Join(", ", offices.GetAllTarga())}, Ford Store {offices.IsFordStore()}, open now {offices.IsDealerOpenNow()}");
            // C3 banners
            Console.WriteLine("banners: " + string.Join(" | ", banners.GetBanners().Select(b => $"{b.name} '{b.titolo}' {b.linkUrl}")));
            // C4 news
            Console.WriteLine($"news: {string.Join(", ", news.GetNews().Select(n => n.urlName))}; dealer: {string.Join(", ", news.GetNewsDealer().Select(n => n.urlName))}; "
                + $"'nuova-ford-puma' valid {news.IsNewsNameValid("nuova-ford-puma")}, news 20 '{news.GetANewsDealer(20)?.urlName}'");
            // C5 offers
            var byCategory = offers.GetOffersByCategory("promo-veicoli-commerciali");
            // byCategory was fetched above so that its promozioni list can be printed here. Each
            // featured item carries both an Offer and its Category, which is why both urlName and
            // name appear.
            Console.WriteLine($"offers: {string.Join(", ", offers.GetOffers().promozioni.Select(p => p.urlName))}; categories {string.Join(", ", offers.GetOffersCategories().Select(c => c.name))}; "
                + $"commercial {string.Join(", ", byCategory.promozioni.Select(p => p.urlName))}; featured {string.Join(", ", offers.GetFeaturedOffers().Select(o => o.Offer.urlName + " (" + o.Category.name + ")"))}; "
                + $"'pumada199euro' must redirect {offers.IsPromoNameValidButMustRedirect("pumada199euro")}; dealer offers (retailer): {offers.GetOffersDealer().promozioni.Count}");
            // C6 pages
            Console.WriteLine($"pages: {pages.GetChiSiamo()?.GetType().Name}, {pages.GetHome()?.GetType().Name}, {pages.GetFordService()?.GetType().Name}");
            // C7 landings
            var landing = landings.GetLandingByUrlName("porte-aperte");
            // landing is the result of the lookup by URL name above; its slider count and
            // typeStock list are printed next to the total number of landings.
            Console.WriteLine($"landings: {landings.GetLandings().Count}, 'porte-aperte' {landing.urlName} (slider {landing.slider.Count}, stock {string.Join(",", landing.typeStock)})");
            // C9 placeholders
            Console.WriteLine("placeholders: " + placeholders.ReplacePlaceHolders("{dealername} a {city} ({citylink}), anche a {citieswithoutprimary}: tel. {telVendita}"));
            // C10 stock policies
            var stock = stockData.GetStockData();
            // Vehicles[0] needs at least one vehicle in the stock-data content, because indexing
            // an empty list throws.
            Console.WriteLine($"stock policies: {stock.Vehicles.Count} vehicle(s), UID {stock.Vehicles[0].vehicle.UID} at {stock.Vehicles[0].vehicle.RetailPrice}, "
                + $"disabled carlines {string.Join(", ", stock.DisableCarline)}, disabled vehicles {string.Join(", ", stock.DisableVehicles)}");
        }
    }
}
