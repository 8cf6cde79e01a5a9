/*
 * Declares the motorcycle stock queries: the full list with or without new vehicles, favourites by
 * id, and random, similar and sample picks. It also declares filtered stock and its summary, and a
 * single vehicle by uid. Helpers turn filters or query strings into text and map URL path
 * segments.
 */
using Zalrador.Core.Data.Models;
using Zalrador.Core.Services.Financial;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Vehicles
{
    public interface IMotorCycleService
    {
        List<MotorCycle> GetAllVehicles(bool includeNewVehicles = true);
        string FiltersParametersToString(FiltersDTO filters, bool onlyForH1Tags = false);
        List<MotorCycle> GetFavourites(long[] ids, string orderBy = null);
        List<MotorCycle> GetRandomVehicles(int quantity = 8);
        /// <summary>
        /// Returns at most max vehicles, 8 by default, related to the vehicle with sameVehicleUID.
        /// Among the boolean flags, only sameBodyNearPrice is on by default.
        /// </summary>
        List<MotorCycle> GetSameVehicles(long sameVehicleUID, int max = 8, string onlyMacroUsageCode = "", bool sameBodyCode = false, bool sameBodyNearPrice = true, bool sameBodyAndFuel = false, bool sameBodyAndTransmission = false, bool SameBody = false, bool onlyNearPrive = false, bool randomVehicle = false, bool onlyWithPhoto = false);
        /// <summary>
        /// Defaults to 8 vehicles with macroUsageCode "usata", ordered by OrderBy.LastUpdateDown,
        /// with every other flag off.
        /// </summary>
        List<MotorCycle> GetSampleVehicles(int quantity = 8, string macroUsageCode = "usata", bool iscommercial = false, bool mixVehicle = false, bool ispromo = false, OrderBy orderBy = OrderBy.LastUpdateDown, string brand = "");

        List<MotorCycle> GetStockFilteredDTO(FiltersDTO filter);
        /// <summary>
        /// Works on a stock list the caller passes in, such as the result of GetStockFilteredDTO.
        /// The filters, slider flag and financial presets are optional, and isLanbeVanStock is on
        /// by default.
        /// </summary>
        StockSummaryDTO GetStockSummary(List<MotorCycle> stock, FiltersDTO filters = null, bool slider = false, bool isLanbeVanStock = true, List<PresetParameters> financialParams = null);
        MotorCycle GetVehicle(long uid);
        string QueryStringParametersToString(System.Collections.Specialized.NameValueCollection query, string onlyForKey = "");
        Dictionary<string, MapPathInfo> GetPathSegmentsMap();
    }
}
