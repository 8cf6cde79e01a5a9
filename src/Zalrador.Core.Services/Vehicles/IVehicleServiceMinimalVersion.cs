/*
 * Contract to look up a vehicle, or a sold vehicle, by long uid and integer dealer ID, returning
 * the data-layer Vehicle model.
 */
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;

namespace Zalrador.Core.Services.Vehicles
{
    public interface IVehicleServiceMinimalVersion
    {
        public Zalrador.Core.Data.Models.Vehicle GetVehicle(long uid, int dealerID);
        public Zalrador.Core.Data.Models.Vehicle GetVehicleSold(long uid, int dealerID);
    }

}
