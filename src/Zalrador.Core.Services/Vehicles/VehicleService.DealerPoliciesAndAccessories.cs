/*
 * Decides which vehicles stay in a listing by checking them against stock publication data, copies
 * price and financing overrides from stock while their publication window is open, recomputes each
 * kept vehicle's sale price and attaches accessory lists. FilterAllVehiclesByStockData works in
 * two passes: the first chooses which vehicles to include and copies stock fields, taking a
 * separate new or used path; the second recomputes flags and SalePrice on the included vehicles,
 * then drops any that are not visible. IncludeAllAccessories calls the data provider for each
 * vehicle and splits the charged accessories by type code. Both methods change the Vehicle objects
 * they are given and return new lists holding the same references.
 */
using System;
using Zalrador.Core.Data.Models;
using System.Collections.Generic;
using System.Linq;
using Zalrador.Core.Data.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using lanbevan.umbraco.ModelsStandard;

namespace Zalrador.Core.Services.Vehicles
{
    public partial class VehicleService : IVehicleService
    {
        /// <summary>
        /// Vehicles whose MacroUsageCode is exactly "nuova" take the new path. Every other code,
        /// including null, takes the used path. Vehicles that are not included in the first pass
        /// are simply absent from the result.
        /// </summary>
        private List<Vehicle> FilterAllVehiclesByStockData(List<Vehicle> vehicles)
        {
            List<Vehicle> result = new List<Vehicle>();
            // Stock data is fetched once per call and shared by all vehicles in the loop. It is
            // dereferenced below without a null check.
            GestioneStock stockData = _vehiclesStockService.GetStockData();

            // DateTime.Now already has Local kind, so ToLocalTime returns it unchanged.
            // Publication dates are also converted to local time before the comparison.
            DateTime now = DateTime.Now.ToLocalTime();

            foreach (Vehicle vehicle in vehicles)
            {
                vehicle.visible = true; // vehicle begin as visible by default

                if (vehicle.MacroUsageCode == "nuova")
                {
                    // "New" vehicle managment

                    // Vehicle must have a price
                    vehicle.visible = vehicle.RetailPrice.HasValue && vehicle.RetailPrice.Value > 0;

                    // Vehicles are matched by UID and only the first entry with a non-null vehicle
                    // counts. A null Vehicles list yields null, which sends the vehicle to the
                    // disable-list checks.
                    VehicleSinglePers vehicleStockData = stockData.Vehicles?.FirstOrDefault(v => v.vehicle != null && v.vehicle.UID == vehicle.UID);
                    if (vehicleStockData != null && vehicleStockData.vehicle != null)
                    {
                        // The stock entry's pubblica flag replaces the price-based visibility. A
                        // stock-listed vehicle with no price can therefore become visible, and a
                        // priced one can be hidden.
                        vehicle.visible = vehicleStockData.pubblica;
                        // An unset (default) date makes that bound open-ended: MinValue for the
                        // start, MaxValue for the end. For example, no dataPub and a finePub in
                        // the past gives a closed window, so no override is applied.
                        DateTime startDate = vehicleStockData.dataPub != default(DateTime) ? vehicleStockData.dataPub.ToLocalTime() : DateTime.MinValue;
                        DateTime endDate = vehicleStockData.finePub != default(DateTime) ? vehicleStockData.finePub.ToLocalTime() : DateTime.MaxValue;

                        if (startDate <= now && now <= endDate)
                        {
                            // overrides the sales price if promo valid 
                            VehiclePers stockVehicle = vehicleStockData.vehicle;

                            vehicle.HasDiscountOverride = true;
                            vehicle.RetailPrice = stockVehicle.RetailPrice;

                            vehicle.RetailPricePrimaryDiscount = stockVehicle.firstSale;
                            vehicle.RetailPriceSecondaryDiscount = stockVehicle.extrasale;
                            vehicle.RetailPricePrimaryDiscountLabel = stockVehicle.firstSalelbl;
                            vehicle.RetailPriceSecondaryDiscountLabel = stockVehicle.extraSalelbl;

                            vehicle.OptionalPrice = stockVehicle.PrezzoOptional.GetValueOrDefault();

                            // Example: retail 20000 + optional 1500 − firstSale 2000 − extrasale
                            // 500 = 19000. For new vehicles the second pass overwrites this with
                            // its own formula.
                            vehicle.SalePrice = (vehicle.RetailPrice.Value + stockVehicle.PrezzoOptional.GetValueOrDefault() - stockVehicle.firstSale.GetValueOrDefault() - stockVehicle.extrasale.GetValueOrDefault());

                            if (!string.IsNullOrWhiteSpace(stockVehicle.CondizioniDiVendita))
                            {
                                vehicle.TermsOfSale = stockVehicle.CondizioniDiVendita;
                            }

                            // A promo flag that is already "S" (in any case) is kept. Otherwise
                            // the flag comes from isOffer.
                            if (string.IsNullOrEmpty(vehicle.IsPromo) || vehicle.IsPromo.ToLower() != "s")
                            {
                                // se il "veicolo" non è già preso nella promo, prendo lo stato dal db.
                                vehicle.IsPromo = vehicleStockData.isOffer ? "S" : "N";
                            }

                            vehicle.DiscountDescription = vehicleStockData.descrizioneOfferta;

                            result.Add(vehicle);
                        }
                        else
                        {
                            // The price is outside its date range
                            if (vehicle.visible)
                            {
                                // Outside the window no overrides are copied, and the vehicle is
                                // kept only if pubblica is true.
                                result.Add(vehicle);
                            }
                        }
                    }
                    else if (vehicle.visible && stockData.DisableCarline == null && stockData.DisableVehicles == null)
                    {
                        // Not found in stock data and no disabling override can be addded to the list
                        result.Add(vehicle);
                    }
                    // Checks for disabling data (Additional standard)
                    else if (vehicle.visible && (stockData.DisableCarline == null || !stockData.DisableCarline.Any(grpmod => grpmod.ToLower() == vehicle.ModelGroup?.ToLower()))
                        && (stockData.DisableVehicles == null || !stockData.DisableVehicles.Any(uid => uid == vehicle.UID)))
                    {
                        // This branch is reached when at least one disable list exists. The
                        // vehicle is kept unless its ModelGroup matches an entry in DisableCarline
                        // (compared case-insensitively) or its UID is listed in DisableVehicles.
                        result.Add(vehicle);
                    }
                }
                else
                {
                    // "Used" vehicle managment

                    // Vehicle must have a sale price
                    vehicle.visible = vehicle.SalePrice.HasValue && vehicle.SalePrice.Value > 0;

                    // Mirrors the new-vehicle path, but uses VehiclesUsed and the Used disable
                    // lists, and also copies financing fields.
                    VehicleSinglePers vehicleStockData = stockData.VehiclesUsed?.FirstOrDefault(v => v.vehicle != null && v.vehicle.UID == vehicle.UID);
                    if (vehicleStockData != null && vehicleStockData.vehicle != null)
                    {
                        vehicle.visible = vehicleStockData.pubblica;
                        DateTime startDate = vehicleStockData.dataPub != default(DateTime) ? vehicleStockData.dataPub.ToLocalTime() : DateTime.MinValue;
                        DateTime endDate = vehicleStockData.finePub != default(DateTime) ? vehicleStockData.finePub.ToLocalTime() : DateTime.MaxValue;

                        if (startDate <= now && now <= endDate)
                        {
                            // overrides the sales price if promo valid 
                            VehiclePers stockVehicle = vehicleStockData.vehicle;

                            vehicle.HasDiscountOverride = true;
                            vehicle.RetailPrice = stockVehicle.RetailPrice;

                            vehicle.RetailPricePrimaryDiscount = stockVehicle.firstSale;
                            vehicle.RetailPriceSecondaryDiscount = stockVehicle.extrasale;
                            vehicle.RetailPricePrimaryDiscountLabel = stockVehicle.firstSalelbl;
                            vehicle.RetailPriceSecondaryDiscountLabel = stockVehicle.extraSalelbl;

                            vehicle.OptionalPrice = stockVehicle.PrezzoOptional.GetValueOrDefault();

                            // Financing price, instalment, term and rate fields are copied from
                            // stock only on the used path.
                            vehicle.PriceFinanziamento = stockVehicle.PrezzoFinanziamento;
                            vehicle.PriceFinanziamentoLabel = stockVehicle.EtichettaPrezzoFinanziamento;

                            vehicle.MonthlyPayment = stockVehicle.RataMensile;
                            vehicle.Advance = stockVehicle.Anticipo;
                            vehicle.LoanTerm = stockVehicle.DurataRata;
                            vehicle.TAN = stockVehicle.tan;
                            vehicle.TAEG = stockVehicle.taeg;
                            vehicle.VFG = stockVehicle.vfg;

                            // Same formula as the new path. For used vehicles with
                            // HasDiscountOverride, the second pass keeps this value as it is.
                            vehicle.SalePrice = (vehicle.RetailPrice.Value + stockVehicle.PrezzoOptional.GetValueOrDefault() - stockVehicle.firstSale.GetValueOrDefault() - stockVehicle.extrasale.GetValueOrDefault());

                            if (!string.IsNullOrWhiteSpace(stockVehicle.CondizioniDiVendita))
                            {
                                vehicle.TermsOfSale = stockVehicle.CondizioniDiVendita;
                            }

                            if (string.IsNullOrEmpty(vehicle.IsPromo) || vehicle.IsPromo.ToLower() != "s")
                            {
                                // se il "veicolo" non è già preso nella promo, prendo lo stato dal db.
                                vehicle.IsPromo = vehicleStockData.isOffer ? "S" : "N";
                            }

                            vehicle.FinancingDescription = vehicleStockData.descrizioneFinanziamento;
                            vehicle.DiscountDescription = vehicleStockData.descrizioneOfferta;

                            result.Add(vehicle);
                        }
                        else
                        {
                            // The price is outside its date range
                            if (vehicle.visible)
                            {
                                result.Add(vehicle);
                            }
                        }
                    }
                    else if (vehicle.visible && stockData.DisableCarlineUsed == null && stockData.DisableVehiclesUsed == null)
                    {
                        // Not found in stock data and no disabling override can be addded to the list
                        result.Add(vehicle);
                    }
                    // Checks for disabling data (Additional standard)
                    else if (vehicle.visible && (stockData.DisableCarlineUsed == null || !stockData.DisableCarlineUsed.Any(grpmod => grpmod.ToLower() == vehicle.ModelGroup?.ToLower()))
                        && (stockData.DisableVehiclesUsed == null || !stockData.DisableVehiclesUsed.Any(uid => uid == vehicle.UID)))
                    {
                        result.Add(vehicle);
                    }
                }
            }

            // The second pass covers included vehicles only. Visibility is filtered at the end, so
            // flags and prices are set even on vehicles that will be dropped.
            foreach (Vehicle vehicle in result)
            {
                if (vehicle.HasBidsData)
                {
                    // Bids data forces the discount override. A used vehicle with bids then takes
                    // its existing SalePrice unchanged.
                    vehicle.HasDiscountOverride = true;
                }

                // HasFinancingOverride is set only when there is no discount override and
                // MonthlyPayment is positive. It is never cleared here.
                if (!vehicle.HasDiscountOverride)
                {
                    // Only check if the vehicle price was not overriden yet
                    if (vehicle.MonthlyPayment.HasValue && vehicle.MonthlyPayment.Value > 0)
                    {
                        vehicle.HasFinancingOverride = true;
                    }
                }

                // salePrice starts at 0, so a new vehicle without RetailPrice ends with SalePrice
                // 0.
                double salePrice = 0;
                if (vehicle.MacroUsageCode == "nuova")
                {
                    // For new vehicles HasWellaVioFinancing mirrors visible. It is left untouched
                    // for used ones.
                    vehicle.HasWellaVioFinancing = vehicle.visible;

                    if (vehicle.RetailPrice.HasValue)
                    {
                        // Example: retail 25000, optional 1000, discounts 2000, 500 and none gives
                        // TotalDiscount 2500 and salePrice 23500. Unlike the first pass, the third
                        // discount is included here.
                        salePrice = vehicle.RetailPrice.Value + (vehicle.OptionalPrice.HasValue ? vehicle.OptionalPrice.Value : 0);
                        vehicle.TotalDiscount = vehicle.RetailPricePrimaryDiscount.HasValue ? vehicle.RetailPricePrimaryDiscount.Value : 0;
                        vehicle.TotalDiscount = vehicle.TotalDiscount + (vehicle.RetailPriceSecondaryDiscount.HasValue ? vehicle.RetailPriceSecondaryDiscount.Value : 0);
                        vehicle.TotalDiscount = vehicle.TotalDiscount + (vehicle.RetailPriceThirdDiscount.HasValue ? vehicle.RetailPriceThirdDiscount.Value : 0);
                        salePrice -= vehicle.TotalDiscount;
                    }

                    // A negative result is clamped to 0.
                    salePrice = salePrice > 0 ? salePrice : 0;
                }
                else if (vehicle.MacroUsageCode != "nuova")
                {
                    if (vehicle.RetailPrice.HasValue)
                    {
                        if (vehicle.HasDiscountOverride)
                        {
                            // Uses SalePrice as set in the first pass by a stock override, or as
                            // already present when the override comes from bids data.
                            salePrice = vehicle.SalePrice.Value;
                        }
                        else
                        {
                            // A positive primary discount wins: retail + optional − primary, with
                            // the secondary discount ignored. For example, 18000 + 0 − 1000 =
                            // 17000.
                            if (vehicle.RetailPricePrimaryDiscount.HasValue && vehicle.RetailPricePrimaryDiscount.Value > 0)
                            {
                                salePrice = vehicle.RetailPrice.Value;
                                if (vehicle.OptionalPrice.HasValue)
                                {
                                    salePrice = salePrice + vehicle.OptionalPrice.Value;
                                }

                                salePrice = salePrice - vehicle.RetailPricePrimaryDiscount.Value;
                            }
                            else if (vehicle.SalePrice.HasValue && vehicle.SalePrice.Value > 0)
                            {
                                // The primary discount is derived as the gap between retail and
                                // sale price. For example, 18000 − 16500 gives a discount of 1500.
                                // Optional price is not part of this gap.
                                salePrice = vehicle.SalePrice.Value;

                                vehicle.RetailPricePrimaryDiscount = vehicle.RetailPrice - salePrice;
                                if (string.IsNullOrWhiteSpace(vehicle.RetailPricePrimaryDiscountLabel))
                                {
                                    vehicle.RetailPricePrimaryDiscountLabel = "Sconto";
                                }
                            }
                            else
                            {
                                // With no discount information, the sale price is retail plus
                                // optional.
                                salePrice = vehicle.RetailPrice.Value;
                                if (vehicle.OptionalPrice.HasValue)
                                {
                                    salePrice = salePrice + vehicle.OptionalPrice.Value;
                                }
                            }

                            // Any primary discount label still empty on this path gets the fixed
                            // default label.
                            vehicle.RetailPricePrimaryDiscountLabel = !string.IsNullOrWhiteSpace(vehicle.RetailPricePrimaryDiscountLabel) ? vehicle.RetailPricePrimaryDiscountLabel : "Ecoincentivi Ford";
                        }
                    }
                    else
                    {
                        // A used vehicle without RetailPrice keeps its own SalePrice, or 0 when
                        // there is none.
                        salePrice = vehicle.SalePrice.HasValue ? vehicle.SalePrice.Value : 0;
                    }
                }
                else
                {
                    salePrice = vehicle.SalePrice.HasValue ? vehicle.SalePrice.Value : 0;
                }

                // Every included vehicle gets its SalePrice rewritten here, whichever branch
                // computed it.
                vehicle.SalePrice = salePrice;
            }

            // Removes included vehicles whose visible is false, for example a stock entry inside
            // its window with pubblica false.
            result = result.Where(v => v.visible).ToList();

            return result;
        }

        /// <summary>
        /// Makes two data provider calls per vehicle: one for charged accessories and one for
        /// standard accessories. Both use the service's _dealerID.
        /// </summary>
        private List<Vehicle> IncludeAllAccessories(List<Vehicle> vehicles)
        {
            List<Vehicle> result = new List<Vehicle>();

            foreach (Vehicle vehicle in vehicles)
            {
                IList<VehicleAccessory> accessories = _dataProvider.GetAccessories(vehicle.ID, _dealerID, Data.Interfaces.VehicleAccessoryType.Charged);
                IList<VehicleAccessoryStandard> standardAccessories = _dataProvider.GetAccessoriesStandard(vehicle.ID, _dealerID);

                vehicle.StandardAccessories = standardAccessories.Select(s => s.Description).ToList();
                // Type codes are trimmed and upper-cased before comparison, so " l" counts as "L".
                // Charged accessories with any other code appear in neither list.
                vehicle.FreeAccessories = accessories.Where(va => va.Type.Trim().ToUpper() == "L").Select(s => s.Description).ToList();
                vehicle.OptionalAccessories = accessories.Where(va => va.Type.Trim().ToUpper() == "O").Select(s => s.Description).ToList();
                // The Ex lists hold the accessory objects themselves, selected with the same
                // filters as the description lists above.
                vehicle.FreeAccessoriesEx = accessories.Where(va => va.Type.Trim().ToUpper() == "L").ToList();
                vehicle.OptionalAccessoriesEx = accessories.Where(va => va.Type.Trim().ToUpper() == "O").ToList();

                result.Add(vehicle);
            }

            return result;
        }

        /// <summary>
        /// Public entry point that returns the body style computed by _SetCorrectBodyStyle for the
        /// given vehicle.
        /// </summary>
        public string GetBodyStyle(Vehicle v)
        {
            return _SetCorrectBodyStyle(v);
        }
    }
}
