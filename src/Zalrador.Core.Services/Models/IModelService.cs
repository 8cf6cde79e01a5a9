/*
 * Declares model range reads over gammaDto: full, passenger and commercial lists, the same lists
 * grouped by a string category key, and name checks. It also declares details by id and links
 * between models and promotions in both directions.
 */
using lanbevan.umbraco.ModelsStandard;
using Zalrador.Core.Services.Offers;
using System.Collections.Generic;
using System.Linq;

namespace Zalrador.Core.Services.Models
{
    public interface IModelService
    {
        IList<gammaDto> GetModels();
        IList<gammaDto> GetVehiclesModels();
        IList<gammaDto> GetCommercialVehiclesModels();
        IList<IGrouping<string, gammaDto>> GetVehiclesModelsCategories();
        IList<IGrouping<string, gammaDto>> GetCommercialVehiclesModelsCategories();
        bool IsModelNameValid(string modelName);
        /// <summary>
        /// A separate check from IsModelNameValid, for names that are valid but call for a
        /// redirect.
        /// </summary>
        bool IsModelNameValidButMustBeRedirect(string modelName);
        gammaDto GetVehicleModelDetail(int id);
        gammaDto GetVehicleVersionModelDetail(int id);
        gammaDto GetCommercialVehicleModelDetail(int id);
        IList<OfferDto> GetLinkedPromos(gammaDto modelDetail);
        gammaDto GetLinkedModel(promoDto promo);
        IDictionary<string, string> GetVehiclesModelsAllCategories();
        IDictionary<string, string> GetCommercialVehiclesModelsAllCategories();
    }
}
