/*
 * Picks up to max cars that resemble a given one. The reference car and the whole stock are
 * loaded, and the stock is narrowed by the optional usage, body and photo filters. That pool feeds
 * a series of stages, each adding cars only while fewer than max are held. Same body near price
 * comes first; a type R car then gets other R cars, while any other type goes through the
 * flag-enabled stages in fixed order, ending in random picks. A UID-keyed dictionary keeps each
 * car once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.Vehicles
{
    public partial class VehicleService : IVehicleService
    {
        /// <summary>
        /// The cars like a given one (the car form of MotorCycleService.GetSameVehicles): same body near its price,
        /// then, to fill up to max, VIC, same body and fuel, same body and transmission, same body, near price, random.
        /// </summary>
        public List<Vehicle> GetSameVehicles(long sameVehicleUID, int max, string onlyMacroUsageCode = "",
            bool sameBodyCode = false, bool sameBodyNearPrice = true, bool sameBodyAndFuel = false, bool sameBodyAndTransmission = false, bool SameBody = false, bool onlyNearPrive = false, bool randomVehicle = false, bool onlyWithPhoto = false, bool onlyMotorCycles = false, bool applyScarcicty = false, bool filterStockWithDealerPolicies = false)
        {
            Dictionary<long, Vehicle> dictionarySameVehicles = new Dictionary<long, Vehicle>();
            // A null result (no such car under these options) skips every stage, so the method
            // returns an empty list.
            Vehicle vehicle = GetVehicle(sameVehicleUID, filterStockWithDealerPolicies, onlyMotorCycles);

            if (vehicle != null)
            {
                List<Vehicle> allVehicles = GetAllVehicles(true, false, filterStockWithDealerPolicies, onlyMotorCycles);
                if (applyScarcicty || APPLY_SCARCITY_FALLBACK_RULE)
                    allVehicles = ApplyScarcity(allVehicles, "priceup");

                IQueryable<Vehicle> vPartList = allVehicles.AsQueryable();

                // Only these three codes filter, by exact case-sensitive match; any other
                // non-empty code leaves the pool unfiltered.
                if (!string.IsNullOrEmpty(onlyMacroUsageCode))
                    if (onlyMacroUsageCode == "nuova" || onlyMacroUsageCode == "usata" || onlyMacroUsageCode == "km 0")
                        vPartList = vPartList.Where(v => v.MacroUsageCode == onlyMacroUsageCode);

                // Exact, case-sensitive body match, unlike the lowercased comparisons of the
                // stages below.
                if (sameBodyCode)
                    vPartList = vPartList.Where(v => v.BodyStyle == vehicle.BodyStyle);

                if (onlyWithPhoto)
                    vPartList = vPartList.Where(v => v.ImagesCount > 0);

                // From here allVehicles is the filtered pool that every later stage and the random
                // picks draw from; the reference car may be in it, so each stage excludes its UID.
                allVehicles = vPartList.ToList();

                if (sameBodyNearPrice)
                {
                    // The two ranges together mean within 3000 either way, bounds included: for a
                    // reference at 20000, 17000 to 23000 qualify and 16999 does not.
                    vPartList = vPartList.Where(v => v.UID != vehicle.UID
                                                    && v.BodyStyle.ToLower() == vehicle.BodyStyle.ToLower()
                                                    &&
                                                    (
                                                        (v.SalePrice <= vehicle.SalePrice
                                                        && v.SalePrice >= vehicle.SalePrice - 3000)
                                                    ||
                                                        (v.SalePrice >= vehicle.SalePrice
                                                        && v.SalePrice <= vehicle.SalePrice + 3000)
                                                    )
                                                 );

                    foreach (var item in vPartList.ToList())
                    {
                        dictionarySameVehicles.Add(item.UID, item);
                        // The test comes after Add, so the loop stops at max; with max 0 or below,
                        // one matching car is still added.
                        if (dictionarySameVehicles.Count > max - 1)
                            break;
                    }
                }

                // A type R car (any case) gets only this stage: every later one requires a type
                // other than R, so their flags do nothing for it.
                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() == "R")
                {
                    AddSameVehicles(dictionarySameVehicles, allVehicles.Where(v => v.UID != vehicle.UID && v.VehicleType.ToUpper() == "R"), max);
                }

                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && sameBodyAndFuel == true)
                {
                    AddSameVehicles(dictionarySameVehicles, allVehicles.Where(v => v.UID != vehicle.UID
                                                    && v.BodyStyle.ToLower() == vehicle.BodyStyle.ToLower()
                                                    && v.Fuel.ToLower() == vehicle.Fuel.ToLower()), max);
                }

                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && sameBodyAndTransmission == true)
                {
                    AddSameVehicles(dictionarySameVehicles, allVehicles.Where(v => v.UID != vehicle.UID
                                                    && v.BodyStyle.ToLower() == vehicle.BodyStyle.ToLower()
                                                    && v.Transmission.ToLower() == vehicle.Transmission.ToLower()), max);
                }

                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && SameBody == true)
                {
                    AddSameVehicles(dictionarySameVehicles, allVehicles.Where(v => v.UID != vehicle.UID && v.BodyStyle.ToLower() == vehicle.BodyStyle.ToLower()), max);
                }

                // Same 3000 window as the first stage, but with any body.
                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && onlyNearPrive == true)
                {
                    AddSameVehicles(dictionarySameVehicles, allVehicles.Where(v => v.UID != vehicle.UID
                                                   && (
                                                        (v.SalePrice <= vehicle.SalePrice
                                                        && v.SalePrice >= vehicle.SalePrice - 3000)
                                                        ||
                                                        (v.SalePrice >= vehicle.SalePrice
                                                        && v.SalePrice <= vehicle.SalePrice + 3000)
                                                    )), max);
                }

                // The Count check keeps an empty pool from being indexed, as rnd.Next(0, 0)
                // returns 0.
                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && randomVehicle == true && allVehicles.Count > 0)
                {
                    Random rnd = new Random((int)DateTime.Now.Ticks);
                    // Caps the draws at 500, since the pool may hold fewer than max other cars; a
                    // draw that hits the reference or an already chosen car still uses one.
                    int count = 500;
                    while (dictionarySameVehicles.Count < max && count > 0)
                    {
                        Vehicle vr = allVehicles[rnd.Next(0, allVehicles.Count)];
                        if (vr.UID != vehicle.UID && dictionarySameVehicles.ContainsKey(vr.UID) == false)
                        {
                            dictionarySameVehicles.Add(vr.UID, vr);
                        }

                        count--;
                    }
                }
            }

            return dictionarySameVehicles.Values.ToList();
        }

        /// <summary>
        /// Adds candidates in their order, skipping UIDs already held, and stops once the count
        /// reaches max; callers enter it only below max.
        /// </summary>
        private static void AddSameVehicles(Dictionary<long, Vehicle> dictionarySameVehicles, IEnumerable<Vehicle> candidates, int max)
        {
            foreach (var item in candidates)
            {
                if (dictionarySameVehicles.ContainsKey(item.UID) == false)
                    dictionarySameVehicles.Add(item.UID, item);

                if (dictionarySameVehicles.Count > max - 1)
                    break;
            }
        }
    }
}
