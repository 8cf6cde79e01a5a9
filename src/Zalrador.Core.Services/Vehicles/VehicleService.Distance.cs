/*
 * Stores on each car of a stock list, in place, its GeometryDistance from a target latitude and
 * longitude.
 */
using System.Collections.Generic;
 
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.Vehicles {
    public partial class VehicleService : IVehicleService {
        public void CalulateStockDistanceFromATarget(
            double targetLatitude,
            double targetLongitude,
            List<Vehicle> stock) {
            foreach (var vehicle in stock) {
                // Every car needs Latitude and Longitude set, since .Value on a null one throws.
                vehicle.DistanceFromATarget = GeometryDistance(
                    targetLatitude,
                    targetLongitude,
                    vehicle.Latitude.Value,
                    vehicle.Longitude.Value,
                    'K');
            }
        }
    }
}
