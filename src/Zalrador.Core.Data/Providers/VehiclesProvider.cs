/*
 * Reads stock vehicles and attaches their accessories. The list path loads a dealer's cars and all
 * of that dealer's accessories in three queries, then assigns accessories per car in memory. The
 * single-car paths load one car, from stock or from the sold context, and attach its accessories
 * through GetAccessoriesStandard and GetAccessories. Accessories always come from the stock
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Providers
{
    /// <summary>
    /// The car stock over EF Core (SQLite): stock rows, sold cars and accessories.
    /// </summary>
    public class VehiclesProvider : IVehiclesProvider
    {
        private readonly VehiclesDbContext _context;
        private readonly VehiclesSoldDbContext _soldContext;

        public VehiclesProvider(VehiclesDbContext context, VehiclesSoldDbContext soldContext)
        {
            _context = context;
            _soldContext = soldContext;
        }

        public IEnumerable<Vehicle> GetVehicles(int dealerID, out int totalItems, CPWQuery query)
        {
            var vehicles = _context.Vehicles.AsNoTracking().Where(v => v.IDDealer == dealerID).OrderBy(v => v.ID).ToList();
            // totalItems is the count of every car the dealer has, taken from the loaded list.
            totalItems = vehicles.Count;

            // Loading each accessory table once and grouping by vehicle avoids one query per car.
            var standard = _context.VehicleAccessoriesStandard.AsNoTracking().Where(a => a.IDDealer == dealerID).ToLookup(a => a.IDVehicle);
            // Trim and ToUpper make codes such as " o" count as optional.
            var optional = _context.VehicleAccessories.AsNoTracking().Where(a => a.IDDealer == dealerID && a.Type.Trim().ToUpper() == "O").ToLookup(a => a.IDVehicle);
            foreach (var vehicle in vehicles)
            {
                // A lookup gives an empty sequence for a missing key, so cars without accessories
                // get empty lists, never null.
                vehicle.Accessories = standard[vehicle.ID].ToList();
                vehicle.Optional = optional[vehicle.ID].ToList();
            }
            return vehicles;
        }

        public Vehicle GetVehicle(long uid)
        {
            // A missing car gives null, which WithAccessories passes through unchanged.
            return WithAccessories(_context.Vehicles.AsNoTracking().FirstOrDefault(v => v.UID == uid));
        }

        public Vehicle GetVehicleSold(long uid)
        {
            // The sold car comes from the sold context, but its accessories are read from the
            // stock context by vehicle and dealer ID.
            return WithAccessories(_soldContext.VehiclesSold.AsNoTracking().FirstOrDefault(v => v.UID == uid));
        }

        public IList<VehicleAccessory> GetAccessories(int vehicleID, int dealerID, VehicleAccessoryType type)
        {
            var accessories = _context.VehicleAccessories.AsNoTracking().Where(a => a.IDVehicle == vehicleID && a.IDDealer == dealerID);
            // Charged keeps only a Price above zero; a null price compares false and is dropped,
            // while All keeps every row.
            if (type == VehicleAccessoryType.Charged)
            {
                accessories = accessories.Where(a => a.Price > 0);
            }
            return accessories.OrderBy(a => a.ID).ToList();
        }

        public IList<VehicleAccessoryStandard> GetAccessoriesStandard(int vehicleID, int dealerID)
        {
            return _context.VehicleAccessoriesStandard.AsNoTracking()
                .Where(a => a.IDVehicle == vehicleID && a.IDDealer == dealerID).OrderBy(a => a.ID).ToList();
        }

        private Vehicle WithAccessories(Vehicle vehicle)
        {
            if (vehicle != null)
            {
                vehicle.Accessories = GetAccessoriesStandard(vehicle.ID, vehicle.IDDealer).ToList();
                // Filtered in memory after the query; rows with a null Type are skipped rather
                // than throwing.
                vehicle.Optional = GetAccessories(vehicle.ID, vehicle.IDDealer, VehicleAccessoryType.All)
                    .Where(a => a.Type != null && a.Type.Trim().ToUpper() == "O").ToList();
            }
            return vehicle;
        }
    }
}
