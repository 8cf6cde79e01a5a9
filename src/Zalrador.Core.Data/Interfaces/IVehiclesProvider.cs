using System.Collections.Generic;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Interfaces
{
    /// <summary>
    /// The car stock database: the stock of a dealer, sold cars, accessories.
    /// </summary>
    public interface IVehiclesProvider
    {
        /// <summary>Every stock row of a dealer (with the rows' standard and optional accessories).</summary>
        IEnumerable<Vehicle> GetVehicles(int dealerID, out int totalItems, CPWQuery query);

        Vehicle GetVehicle(long uid);

        /// <summary>A car of the sold table.</summary>
        Vehicle GetVehicleSold(long uid);

        IList<VehicleAccessory> GetAccessories(int vehicleID, int dealerID, VehicleAccessoryType type);

        IList<VehicleAccessoryStandard> GetAccessoriesStandard(int vehicleID, int dealerID);
    }

    /// <summary>
    /// Which accessories to read: all, or only those with a price.
    /// </summary>
    public enum VehicleAccessoryType
    {
        All = 0,
        Charged = 1
    }

    /// <summary>
    /// The query of a stock read; a new CPWQuery means every row.
    /// </summary>
    public class CPWQuery
    {
    }
}
