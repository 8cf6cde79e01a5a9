/*
 * Looks up single vehicles from current stock or from sold records and fills in their accessory
 * lists. It also groups identical new vehicles into one entry that counts the copies, picks random
 * vehicles, and filters favourites by ID. GetVehicle, GetRandomVehicles and GetFavourites all read
 * stock through GetAllVehicles with the same first two arguments. GetVehicleSold instead reads the
 * data provider, and the image provider when needed. ApplyScarcity and GetFavourites accept the
 * same sort keys, and both fall back to ascending sale price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Interfaces;

namespace Zalrador.Core.Services.Vehicles
{
    public partial class VehicleService : IVehicleService
    {
        public Vehicle GetVehicle(long uid, bool filterStockWithDealerPolicies = false, bool isMotorCycle = false)
        {
            // The uid is compared with both UID and ID, so the first vehicle in GetAllVehicles
            // order that matches either field is returned, and null comes back when nothing
            // matches.
            var vehicle = GetAllVehicles(true, false, filterStockWithDealerPolicies, isMotorCycle).AsQueryable().FirstOrDefault(v => v.UID == uid || v.ID == uid);
            if (vehicle != null)
            {
                var standard = vehicle.Accessories;
                var optionals = vehicle.Optional;

                // The free and extended accessory lists are reset to empty on every lookup. Only
                // the standard and optional lists are filled, each with the Description of its
                // source items.
                vehicle.FreeAccessories = new List<string>();
                vehicle.StandardAccessoriesEx = new List<VehicleAccessory>();
                vehicle.FreeAccessoriesEx = new List<VehicleAccessory>();
                vehicle.OptionalAccessoriesEx = new List<VehicleAccessory>();

                vehicle.StandardAccessories = standard.Count() > 0 ? standard.Select(s => s.Description).ToList() : new List<string>();
                vehicle.OptionalAccessories = optionals.Count() > 0 ? optionals.Select(s => s.Description).ToList() : new List<string>();
            }

            return vehicle;
        }

        public Vehicle GetVehicleSold(long uid)
        {
            var vehicle = _dataProvider.GetVehicleSold(uid);
            if (vehicle != null)
            {
                //Fix correct body style
                vehicle.BodyStyle = _SetCorrectBodyStyle(vehicle);

                // The count is fetched from the image provider only when it is missing or not
                // positive. For example, a stored 0 triggers the lookup, while a stored 5 is kept.
                if (vehicle.ImagesCount == null || vehicle.ImagesCount <= 0)
                    vehicle.ImagesCount = _imageProvider.GetVehicleImagesCount(uid);

                var standard = vehicle.Accessories;
                var optionals = vehicle.Optional;

                vehicle.FreeAccessories = new List<string>();
                vehicle.StandardAccessoriesEx = new List<VehicleAccessory>();
                vehicle.FreeAccessoriesEx = new List<VehicleAccessory>();
                vehicle.OptionalAccessoriesEx = new List<VehicleAccessory>();

                vehicle.StandardAccessories = standard.Count() > 0 ? standard.Select(s => s.Description).ToList() : new List<string>();
                vehicle.OptionalAccessories = optionals.Count() > 0 ? optionals.Select(s => s.Description).ToList() : new List<string>();
            }

            return vehicle;
        }


        /// <summary>
        /// Only new vehicles (UsageTypeCode "26") are grouped. For each factory key, the first
        /// vehicle seen is kept, and its Scarcity ends up as the number of vehicles sharing that
        /// key. For example, three new cars with an equal key become one entry with Scarcity 3, and
        /// a used car stays in the list with Scarcity 0. The Scarcity values of the input objects
        /// are changed in place.
        /// </summary>
        public List<Vehicle> ApplyScarcity(List<Vehicle> stock, string orderby = "priceup")
        {
            // A dictionary for caching vehicle
            // key = Maker|Brand|Model|Version|Color Exterior|Color Interior|BodyStyle
            var cachedVehicles = new Dictionary<VehicleFactoryKey, Vehicle>();
            var retList = new List<Vehicle>();

            // Scarcity is cleared at the start of each vehicle's own pass. A kept vehicle always
            // comes earlier in the list than its duplicates, so increments added by later
            // duplicates are not cleared.
            foreach (var vehicle in stock)
            {
                //Set vehicle scarcity
                vehicle.Scarcity = 0;

                //Get vahicle factory key
                var key = vehicle.GetFactoryKey();


                // 0. Check if it is really a new vehicle by UsageTypeCode = 26 
                if (vehicle.UsageTypeCode == "26")
                {
                    // 1. Check if the vehicle is stored
                    if (!cachedVehicles.ContainsKey(key))
                    {
                        // 1.1. Vehicle was not found, increment current stock and store vehicle
                        vehicle.Scarcity++;
                        cachedVehicles.Add(key, vehicle);
                    }
                    else
                    {
                        // 2.1. Equal vehicle is found, increment its stock
                        //      we don't need to increment current vehicle stock
                        cachedVehicles[key].Scarcity++;
                    }
                } 
                else // 3. Add currently processing vehicle as is because it is not new
                {
                    retList.Add(vehicle);
                }
            }

            // 4. Re-build original list
            // Add new vehicles
            retList.AddRange(cachedVehicles.Values.ToList());

            // Keys are matched case-insensitively, so "KmDown" sorts by Km descending. An unknown
            // key sorts by ascending SalePrice, which also reorders the used vehicles that were
            // added first.
            var ret = retList.AsQueryable();

            // Sort in the given order
            switch (orderby.ToLower())
            {
                case "priceup":
                    ret = ret.OrderBy(v => v.SalePrice);
                    break;

                case "pricedown":
                    ret = ret.OrderByDescending(v => v.SalePrice);
                    break;

                case "kmup":
                    ret = ret.OrderBy(v => v.Km);
                    break;

                case "kmdown":
                    ret = ret.OrderByDescending(v => v.Km);
                    break;

                case "modelup":
                    ret = ret.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                    break;

                case "modeldown":
                    ret = ret.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                    break;

                default:
                    ret = ret.OrderBy(v => v.SalePrice);
                    break;
            }

            return ret.ToList();
        }

        public List<Vehicle> GetRandomVehicles(int quantity = 8, bool filterStockWithDealerPolicies = false)
        {
            List<Vehicle> ret = new List<Vehicle>();

            // Get vehicles
            List<Vehicle> allVehicles = GetAllVehicles(true, false, filterStockWithDealerPolicies);

            // A null or empty stock gives an empty list.
            if (allVehicles != null && allVehicles.Count > 0)
            {
                var indexes = GetRandomRangeIndexes(quantity, allVehicles.Count);
                foreach (int i in indexes)
                {
                    // Any index the list cannot return is skipped by the empty catch, so the
                    // result can hold fewer than quantity vehicles.
                    try
                    {
                        ret.Add(allVehicles[i]);
                    }
                    catch { }
                }
            }

            return ret;
        }

        public List<Vehicle> GetFavourites(int[] ids, string orderBy = null, bool filterStockWithDealerPolicies = false)
        {
            // Vehicles are kept by ID only, not UID, and the filter runs over stock. So duplicate
            // or unknown ids add nothing: ids {5, 5, 9} against a stock holding only ID 5 gives
            // one vehicle.
            var ret = GetAllVehicles(true, false, filterStockWithDealerPolicies)
                    .AsQueryable<Vehicle>()
                    .Where(v => ids.Contains(v.ID));

            // A null orderBy is replaced here because ToLower below needs a string.
            if (orderBy == null) orderBy = "priceup";

            switch (orderBy.ToLower())
            {
                case "priceup":
                    ret = ret.OrderBy(v => v.SalePrice);
                    break;

                case "pricedown":
                    ret = ret.OrderByDescending(v => v.SalePrice);
                    break;

                case "kmup":
                    ret = ret.OrderBy(v => v.Km);
                    break;

                case "kmdown":
                    ret = ret.OrderByDescending(v => v.Km);
                    break;

                case "modelup":
                    ret = ret.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                    break;

                case "modeldown":
                    ret = ret.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                    break;

                default:
                    ret = ret.OrderBy(v => v.SalePrice);
                    break;
            }

            return ret.ToList();
        }
    }
}
