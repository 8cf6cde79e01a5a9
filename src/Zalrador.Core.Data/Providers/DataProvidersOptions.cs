/*
 * Settings object that holds one endpoint address per kind of site content. It is read through
 * IOptions<DataProvidersOptions>, as the image providers take it. The properties are plain strings
 * with no defaults, so any key missing from configuration stays null.
 */
namespace Zalrador.Core.Data.Providers
{
    /// <summary>
    /// The addresses of the sites' content API, one per kind of content (car sites, motorcycle sites, external site).
    /// </summary>
    public class DataProvidersOptions
    {
        /// <summary>
        /// Endpoints of the car sites' content, one per content section, from company data down to
        /// stock data.
        /// </summary>
        public string CompanyAPI { get; set; }
        public string OfficeAPI { get; set; }
        public string BannersAPI { get; set; }
        public string NewsAPI { get; set; }
        public string NewsDealerAPI { get; set; }
        public string OffersAPI { get; set; }
        public string OffersDealerAPI { get; set; }
        public string ChiSiamoAPI { get; set; }
        public string HomeAPI { get; set; }
        public string FordServiceAPI { get; set; }
        public string LandingsAPI { get; set; }
        public string ModelsAPI { get; set; }
        public string VehiclesStockDataAPI { get; set; }

        /// <summary>
        /// Motorcycle counterparts of the car endpoints, plus a teams endpoint that the car group
        /// lacks.
        /// </summary>
        public string MotorCycleCompanyAPI { get; set; }
        public string MotorCycleOfficeAPI { get; set; }
        public string MotorCycleTeamsAPI { get; set; }
        public string MotorCycleBannersAPI { get; set; }
        public string MotorCycleNewsAPI { get; set; }
        public string MotorCycleNewsDealerAPI { get; set; }
        public string MotorCycleOffersAPI { get; set; }
        public string MotorCycleOffersDealerAPI { get; set; }
        public string MotorCycleChiSiamoAPI { get; set; }
        public string MotorCycleLandingsAPI { get; set; }
        public string MotorCycleModelsAPI { get; set; }

        /// <summary>
        /// Addresses of the external motorcycle site and its pages, plus the dealer-location
        /// endpoint.
        /// </summary>
        public string MotorCycleExternalSite { get; set; }
        public string MotorCycleExternalSitePages { get; set; }
        public string MotorCycleDealerLocationAPI { get; set; }
    }
}
