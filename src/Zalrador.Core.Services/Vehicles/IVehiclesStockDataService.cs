/*
 * Declares a contract that returns the stock data as a GestioneStock object.
 */
using lanbevan.umbraco.ModelsStandard;

namespace Zalrador.Core.Services.Vehicles
{
    public interface IVehiclesStockDataService
    {
        GestioneStock GetStockData();
    }
}
