/*
 * Builds a filtered and sorted list of stock vehicles for one search request. It loads all
 * vehicles and may reorder them through ApplyScarcity. It then ANDs one predicate for each filter
 * field that is set into a single expression, and adds an OR-built quick-search predicate over
 * usage and vehicle type. The combined predicate runs over the loaded list. The result is sorted
 * by the requested key, may get accessories added, may be regrouped by price and image presence,
 * and is shuffled when the order is random. When a filter is given, each loaded vehicle's
 * DistanceFromATarget is written as a side effect, and a business-car request writes usageTypeCode
 * back into the caller's filter.
 */
using MailKit.Net.Smtp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using MimeKit;
using PhoneNumbers;
using System.Net.Http;
using Microsoft.AspNetCore.Routing;
using RestSharp;
using Newtonsoft.Json;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using System.Drawing.Imaging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace Zalrador.Core.Services.Vehicles
{
    public partial class VehicleService : IVehicleService
    {
        /// <summary>
        /// Returns the matching vehicles as a list. With a null filter no predicate is added,
        /// distances are not touched and the order falls back to priceup. financialParams matters
        /// only together with advancePayment or importRata. orderExtended regroups the list after
        /// the main sort, and a random order shuffles the list after that regrouping.
        /// </summary>
        public List<Vehicle> GetStockFilteredDTO(FiltersDTO filter, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false,
            List<Zalrador.Core.Services.Financial.PresetParameters> financialParams = null, bool includeAccessories = false, bool onlyMotorCycles = false, bool applyScarcity = false, OrderExtendedType orderExtended = OrderExtendedType.NoExtend)
        {
            // The two passed-through flags decide which stock is loaded, and every filter below is
            // evaluated over what this call returns.
            var allVehicles = GetAllVehicles(true, false, filterStockWithDealerPolicies, onlyMotorCycles);

            // APPLY_SCARCITY_FALLBACK_RULE forces this step even when the caller passes
            // applyScarcity false. The list is replaced by what ApplyScarcity returns before any
            // filter runs.
            if (applyScarcity || APPLY_SCARCITY_FALLBACK_RULE)
            {
                allVehicles = ApplyScarcity(allVehicles, "priceup");
            }
            

            // Starting from an always-true predicate lets each set filter be ANDed on, so an empty
            // filter keeps every vehicle. The lambdas capture filter itself, so its fields are
            // read when the query is enumerated at ToList, not when each clause is added.
            Expression<Func<Vehicle, bool>> filterPredicate = PredicateBuilder.True<Vehicle>();
            if (filter != null)
            {
                // With preset parameters, either advancePayment or importRata sends each vehicle
                // through FiltersVehicle. Without parameters, only importRata still filters,
                // through the monthly-payment method. advancePayment alone without parameters adds
                // nothing.
                if( financialParams != null && (filter.advancePayment.HasValue || filter.importRata.HasValue))
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => _financialService.FiltersVehicle(v, filter, financialParams));            
                else if(filter.importRata.HasValue)
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => _financialService.GetFiltersVehicleByLessThanMonthlyPayment(v, filter.importRata.Value));
                
                
                
                // Text filters trim and lower-case the request value and require exact equality
                // with the lower-cased vehicle field, so a request of " Sport " matches a stored
                // "SPORT".
                if (!string.IsNullOrWhiteSpace(filter.brand))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.Brand.ToLower() == filter.brand.Trim().ToLower());
                }

                if (!string.IsNullOrWhiteSpace(filter.bodystyle))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.BodyStyle.ToLower() == filter.bodystyle.Trim().ToLower());
                }

                if (!string.IsNullOrWhiteSpace(filter.model))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.Model.ToLower() == filter.model.Trim().ToLower());
                }

                if (!string.IsNullOrWhiteSpace(filter.fuel))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.Fuel.ToLower() == filter.fuel.Trim().ToLower());
                }

                if (!string.IsNullOrWhiteSpace(filter.transmission))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.Transmission.ToLower() == filter.transmission.Trim().ToLower());
                }

                if (!string.IsNullOrWhiteSpace(filter.colourbase))
                {
                    // ColourBase and several fields below are null-checked first, so a vehicle
                    // with no value is dropped instead of compared.
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.ColourBase != null && v.ColourBase.ToLower() == filter.colourbase.Trim().ToLower());
                }

                if (!string.IsNullOrWhiteSpace(filter.emissionclass))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.EmissionClass.ToLower() == filter.emissionclass.Trim().ToLower());
                }
                if (!string.IsNullOrWhiteSpace(filter.bidsData))
                {
                    // Matches when any bid name equals the request value. A null bid name is
                    // compared as an empty string, so it never matches a non-blank request.
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.BidsData != null && v.BidsData.Bids!=null && v.BidsData.Bids.Select(x=>(x.Name ??"").ToLower()).Contains(filter.bidsData.Trim().ToLower()));
                }
                if (!string.IsNullOrWhiteSpace(filter.rentData))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.RentData != null && v.RentData.Type.ToLower() == filter.rentData.Trim().ToLower());
                }
                if (!string.IsNullOrWhiteSpace(filter.location))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.Location != null && v.Location.ToLower() == filter.location.Trim().ToLower());
                }
                if (!string.IsNullOrWhiteSpace(filter.modelYear))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.ModelYear != null && v.ModelYear.ToLower() == filter.modelYear.Trim().ToLower());
                }
                if (!string.IsNullOrWhiteSpace(filter.carline))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.Carline != null && v.Carline.ToLower() == filter.carline.Trim().ToLower());
                }
                // Unlike the checks above, this uses IsNullOrEmpty and Contains. A label of only
                // spaces passes the check and trims to empty, so it keeps every vehicle whose
                // PromoLabel is non-null, since every string contains the empty string.
                if (!string.IsNullOrEmpty(filter.promolabel))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.PromoLabel != null && v.PromoLabel.ToLower().Contains(filter.promolabel.Trim().ToLower()));
                }
                if (!string.IsNullOrEmpty(filter.campoLibero))
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.CampoLibero != null && v.CampoLibero.ToLower() == filter.campoLibero.Trim().ToLower());
                }


                // commercial restricts to VehicleType "R" here and also sets the quick-search type
                // further down, so the two conditions agree.
                if (filter.commercial)
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.VehicleType == "R");
                }

                // The boolean warranty flags and warrantycode all test the same WarrantyCode
                // field. Setting two flags for different codes, or a flag plus a different
                // warrantycode, leaves no vehicle.
                if (filter.psp)
                {                    
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.WarrantyCode == 24);
                }

                if (filter.dwa)
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.WarrantyCode == 25);
                }
                
                // Porsche Approved 
                if (filter.porscheapproved)
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.WarrantyCode == 27);
                }

                // Ford Approved
                if (filter.fordapproved)
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.WarrantyCode == 38);
                }

                // Ford Protect
                if (filter.fordprotect)
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.WarrantyCode == 39);
                }

                if (filter.youngdriversfits)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.IsYoungDriverFit == true);
                }
                
                

                if (filter.warrantycode.HasValue)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.WarrantyCode == filter.warrantycode);
                }

                // A comparison against a null SalePrice is false, so vehicles without a sale price
                // drop out whenever a min or max price is given.
                if (filter.maxprice.HasValue)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.SalePrice <= filter.maxprice.Value);
                }

                if (filter.minprice.HasValue)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.SalePrice >= filter.minprice.Value);
                }

                // minyear and minyearrange both set a lower bound on RegistrationYear, so when
                // both are present the larger one decides. For example, bounds of 2015 and 2018
                // keep only vehicles from 2018 onward.
                if (filter.minyear.HasValue)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.RegistrationYear >= filter.minyear.Value);
                }

                if (filter.minyearrange.HasValue)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate,
                            v => v.RegistrationYear >= filter.minyearrange.Value);
                }

                if (filter.maxyearrange.HasValue)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate,
                            v => v.RegistrationYear <= filter.maxyearrange.Value);
                }

                if (filter.maxkm.HasValue)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.Km <= filter.maxkm.Value);
                }

                if (filter.onlywithphoto)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.ImagesCount > 0);
                }
                
                if (filter.ContoVendita)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.UsageTypeCode == "4");
                }
                
                if (filter.promo)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.IsPromo != null && v.IsPromo.Trim().ToLower() == "s");
                }
                
                // businesscar replaces any usageTypeCode the caller sent with "2". The write stays
                // on the caller's filter object after this method returns.
                if (filter.businesscar)
                {
                    filter.usageTypeCode = "2";
                }

                // Only the request value is trimmed, so a stored code that carries spaces does not
                // match.
                if (!string.IsNullOrWhiteSpace(filter.usageTypeCode))
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate,
                            v => v.UsageTypeCode == filter.usageTypeCode.Trim());
                }

                if (!string.IsNullOrWhiteSpace(filter.usageType))
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.UsageType == filter.usageType.Trim());
                }

                // A null IsRaceCar counts as not a race car.
                if (filter.racecar)
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.IsRaceCar != null && v.IsRaceCar.Value == true);
                }

                // eco keeps every fuel except the two listed values. The vehicle's fuel is
                // lower-cased before the comparison, so case does not matter.
                if (filter.eco)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate,
                            v => v.Fuel.ToLower() != "benzina" && v.Fuel.ToLower() != "gasolio");
                }

                if (filter.doors != null)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.Doors == filter.doors.Value);
                }

                if (filter.seats != null)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.Seats == filter.seats.Value);
                }                
                             
                // A single statuscode takes precedence over statuscodeList. In the list case a
                // null StatusCode is turned into -1, so such a vehicle matches only if the list
                // contains -1.
                if (filter.statuscode!=null)
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => v.StatusCode==filter.statuscode.Value);
                else if (filter.statuscodeList != null && filter.statuscodeList.Count > 0)
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => filter.statuscodeList.Contains(v.StatusCode ?? -1));


                // The vehicle-type list is taken once here, and a null or empty list adds no
                // condition.
                var vehicletypeschar = filter.GetVehicleTypes();
                if (vehicletypeschar != null && vehicletypeschar.Count > 0)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate, v => vehicletypeschar.Contains(v.VehicleType));
                }

                if (filter.claimablevat != null)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate,
                            v => v.ClaimableVAT == filter.claimablevat.Value);
                }

                // Only a true isvatexcluded filters, keeping VAT-excluded vehicles. A false value
                // means no restriction, not only non-excluded vehicles.
                if (filter.isvatexcluded)
                {
                    filterPredicate =
                        PredicateBuilder.And(filterPredicate,
                            v => v.IsVATExcluded == filter.isvatexcluded);
                }

                // "4x4" in any letter case is a special value that matches any of the three listed
                // TractionCode values, compared upper-cased. Any other text is compared with the
                // Traction field instead.
                if (!string.IsNullOrWhiteSpace(filter.traction))
                {
                    if (filter.traction.Trim().ToLower() == "4x4")
                        filterPredicate = PredicateBuilder.And(filterPredicate, v => v.TractionCode != null && (v.TractionCode.ToUpper() == "I" || v.TractionCode.ToUpper() == "P+A" || v.TractionCode.ToUpper() == "A+P"));
                    else
                        filterPredicate = PredicateBuilder.And(filterPredicate, v => v.Traction != null && v.Traction.ToLower() == filter.traction.Trim().ToLower());
                }

                if (filter.haslesaphotos)
                {
                    // A null HasLESAPhotos fails the HasValue test, so only vehicles explicitly
                    // marked true pass; HasLESAVideos below works the same way.
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.HasLESAPhotos.HasValue == true && v.HasLESAPhotos == true);
                }

                if (filter.haslesavideos)
                {
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.HasLESAVideos.HasValue == true && v.HasLESAVideos == true);
                }

                // The used-price bounds are inclusive, and a SalePrice of exactly 0 always passes.
                // With bounds 10000 and 20000, prices 0, 10000 and 20000 stay and 25000 goes. A
                // null SalePrice also goes, because neither test is true for it.
                if (filter.minUsedPriceEvaluation != null && filter.maxUsedPriceEvaluation != null)
                    filterPredicate = PredicateBuilder.And(filterPredicate, v => v.SalePrice == 0 || (v.SalePrice >= filter.minUsedPriceEvaluation && v.SalePrice <= filter.maxUsedPriceEvaluation));
                else
                {
                    if (filter.minUsedPriceEvaluation != null)
                        filterPredicate = PredicateBuilder.And(filterPredicate, v => v.SalePrice == 0 || v.SalePrice >= filter.minUsedPriceEvaluation);
                    else if (filter.maxUsedPriceEvaluation != null)
                        filterPredicate = PredicateBuilder.And(filterPredicate, v => v.SalePrice == 0 || v.SalePrice <= filter.maxUsedPriceEvaluation);
                }
                // Distances are written onto every loaded vehicle before filtering. Without both
                // coordinates all values become 0, so distanceup and distancedown give no
                // distance-based order.
                if (filter.lat != null && filter.lng != null)
                    CalulateStockDistanceFromATarget(filter.lat.Value, filter.lng.Value, allVehicles);
                else
                    foreach (var v in allVehicles)
                        v.DistanceFromATarget = 0;


                /* RICERCA VELOCE */

                /* Macro Usage Code */
                List<string> macrousage = new List<string>();
                // Each selected usage adds one lower-case code. Selecting several matches a
                // vehicle with any of them, because the codes feed an OR predicate.
                if (filter.newvehicles)
                    macrousage.Add("nuova");

                if (filter.usedvehicles)
                    macrousage.Add("usata");

                if (filter.km0)
                    macrousage.Add("km 0");

                // Joining here and splitting on commas below gives back the same codes. The string
                // itself only tells whether any usage was chosen.
                string macrousagecode = string.Join(",", macrousage.ToArray());

                /* VehicleType */
                string vehicletypechar = string.Empty;
                // Either vic or commercial selects type "R" for the quick search.
                if (filter.vic || filter.commercial)
                    vehicletypechar = "R";

                /* Blocca il dettaglio del mezzo in vendita */
                var filterPredicateFilterDetailVehicle = PredicateBuilder.False<Vehicle>();
                // condizionesearch records whether any OR branch was added. Without it, the
                // predicate would stay at the always-false start and reject every vehicle.
                bool condizionesearch = false;

                if (!string.IsNullOrWhiteSpace(macrousagecode))
                {
                    /* elimino la virgola da macrousagecode*/
                    string[] mVehicleUsage = macrousagecode.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    // separatesVehiclesFromVic splits usage results by type. When vic or
                    // commercial is set, only type "R" vehicles of the chosen usages match;
                    // otherwise type "R" is excluded.
                    if (separatesVehiclesFromVic)
                    {
                        /* Se filtro e c'è almeno una selezione, la seconda condizione esclude nel filtro i VIC */
                        if (!string.IsNullOrEmpty(vehicletypechar))
                            filterPredicateFilterDetailVehicle = PredicateBuilder.Or(filterPredicateFilterDetailVehicle, v => mVehicleUsage.Contains(v.MacroUsageCode.ToLower()) && v.VehicleType == "R");
                        else
                            filterPredicateFilterDetailVehicle = PredicateBuilder.Or(filterPredicateFilterDetailVehicle, v => mVehicleUsage.Contains(v.MacroUsageCode.ToLower()) && v.VehicleType != "R");
                    }
                    else
                        filterPredicateFilterDetailVehicle = PredicateBuilder.Or(filterPredicateFilterDetailVehicle, v => mVehicleUsage.Contains(v.MacroUsageCode.ToLower()));

                    condizionesearch = true;
                }
                else if (!string.IsNullOrWhiteSpace(vehicletypechar))
                {
                    // With no usage selected but vic or commercial set, only type "R" matches,
                    // whatever separatesVehiclesFromVic says.
                    filterPredicateFilterDetailVehicle = PredicateBuilder.Or(filterPredicateFilterDetailVehicle, v => v.VehicleType == "R");
                    condizionesearch = true;
                }
               else if (separatesVehiclesFromVic)
                {
                    // With no usage and no type, separatesVehiclesFromVic on its own still
                    // excludes type "R" vehicles.
                    filterPredicateFilterDetailVehicle = PredicateBuilder.Or(filterPredicateFilterDetailVehicle, v => v.VehicleType != "R");
                    condizionesearch = true;
                }

                // When no quick-search choice applies, the OR part becomes always true, so ANDing
                // it below changes nothing.
                if (!condizionesearch)
                    filterPredicateFilterDetailVehicle = PredicateBuilder.True<Vehicle>();

                /* aggiungo le condizioni di espressione alla precedente */
                filterPredicate = PredicateBuilder.And(filterPredicate, filterPredicateFilterDetailVehicle);
            }
            // The combined predicate is applied once here. With a null filter it is still the
            // initial always-true predicate, so every loaded vehicle passes.
            var query = allVehicles.AsQueryable().Where(filterPredicate);
            // A null filter or a null orderby defaults to priceup. The switch lower-cases the key,
            // so matching ignores case.
            var order = filter != null && filter.orderby != null ? filter.orderby : "priceup";

            switch (order.ToLower())
            {
                case "priceup":
                    // A positive SalePrice is used, otherwise RetailPrice. For example, SalePrice
                    // 0 with RetailPrice 30000 sorts as 30000, while SalePrice 25000 sorts as
                    // 25000.
                    query = query.OrderBy(v => v.SalePrice.HasValue && v.SalePrice.Value > 0 ? v.SalePrice : v.RetailPrice);
                    break;
                case "pricedown":
                    query = query.OrderByDescending(v => v.SalePrice.HasValue && v.SalePrice.Value > 0 ? v.SalePrice : v.RetailPrice);
                    break;
                case "kmup":
                    query = query.OrderBy(v => v.Km);
                    break;
                case "kmdown":
                    query = query.OrderByDescending(v => v.Km);
                    break;

                case "modelup":
                    // Vehicles are sorted by brand first, then by model within the same brand; the
                    // descending case reverses both keys.
                    query = query.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                    break;
                case "modeldown":
                    query = query.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                    break;
                case "lastupdateup":
                    query = query.OrderBy(v => v.LastUpdate);
                    break;
                case "lastupdatedown":
                    query = query.OrderByDescending(v => v.LastUpdate);
                    break;
                case "distanceup":
                    // This relies on DistanceFromATarget being set above; without coordinates
                    // every value is 0.
                    query = query.OrderBy(v => v.DistanceFromATarget);
                    break;
                case "distancedown":
                    query = query.OrderByDescending(v => v.DistanceFromATarget);
                    break;
                case "annoimmup":
                    // A missing registration year counts as 1970, which puts those vehicles first
                    // when ascending and last when descending.
                    query = query.OrderBy(v => v.RegistrationYear ?? 1970);
                    break;
                case "annoimmdown":
                    query = query.OrderByDescending(v => v.RegistrationYear ?? 1970);
                    break;
                case "datapubdesc":
                    // A missing insertion date uses the fixed fallback date, so those vehicles
                    // come last in this descending order.
                    query = query.OrderByDescending(v => v.InsertionDate ?? new DateTime(1970, 1, 1));
                    break;
                default:
                    // Any unknown key, including "random", lands here and sorts by SalePrice
                    // ascending. Under the default nullable comparer, null prices come before any
                    // value.
                    query = query.OrderBy(v => v.SalePrice);
                    break;
            }
            // ToList evaluates the filter and the sort once, and every later step works on this
            // list.
            List<Vehicle> query_lst = query.ToList();

            if (query_lst != null && includeAccessories)
            {
                // Accessories are added after sorting, and the list is replaced by what
                // IncludeAllAccessories returns.
                query_lst = IncludeAllAccessories(query_lst); //iinclude aggiunta accessori
            }

            if (query_lst!=null && query_lst.Any())
            {
                var lstOrderedForExtendedOrder = new List<Vehicle>();
                // Extended orders split the sorted list into groups with Where, which keeps the
                // sort order inside each group. NoExtend and any other value leave the list
                // unchanged.
                switch (orderExtended)
                {
                    case OrderExtendedType.DoNotHavePriceMapIsFirstWithImage:

                        // The four tests cover every combination of positive SalePrice and
                        // positive ImagesCount, so each vehicle lands in exactly one group. The
                        // order is priced with images, priced without, unpriced with images, then
                        // unpriced without.
                        lstOrderedForExtendedOrder.AddRange(query_lst.Where(ve => { return ve.SalePrice.HasValue && ve.SalePrice.Value > 0 && ve.ImagesCount > 0; }).ToList());
                        lstOrderedForExtendedOrder.AddRange(query_lst.Where(ve => { return ve.SalePrice.HasValue && ve.SalePrice.Value > 0 && ve.ImagesCount <= 0; }).ToList());
                        lstOrderedForExtendedOrder.AddRange(query_lst.Where(ve => { return (!ve.SalePrice.HasValue || ve.SalePrice.Value <= 0) && ve.ImagesCount > 0; }).ToList());
                        lstOrderedForExtendedOrder.AddRange(query_lst.Where(ve => { return (!ve.SalePrice.HasValue || ve.SalePrice.Value <= 0) && ve.ImagesCount <= 0; }).ToList());

                        query_lst = lstOrderedForExtendedOrder;

                        break;
                    case OrderExtendedType.ImageIsFirst:

                        // Vehicles with images come first, and each of the two groups keeps its
                        // sort order.
                        lstOrderedForExtendedOrder.AddRange(query_lst.Where(ve => { return ve.ImagesCount > 0; }).ToList());
                        lstOrderedForExtendedOrder.AddRange(query_lst.Where(ve => { return ve.ImagesCount <= 0; }).ToList());

                        query_lst = lstOrderedForExtendedOrder;

                        break;

                    case OrderExtendedType.PriceMapIsFirst:

                        // A null or non-positive SalePrice counts as unpriced, so those vehicles
                        // go after all priced ones.
                        lstOrderedForExtendedOrder.AddRange(query_lst.Where(ve => { return ve.SalePrice.HasValue && ve.SalePrice.Value > 0; }).ToList());
                        lstOrderedForExtendedOrder.AddRange(query_lst.Where(ve => { return !ve.SalePrice.HasValue || ve.SalePrice.Value <= 0; }).ToList());

                        query_lst = lstOrderedForExtendedOrder;

                        break;
                }
            }

            if (order.ToLower() == "random")
            {
                // The seed adds the year, month and day numbers, so it stays the same within a
                // day. Different days can share a seed: month 3 day 5 and month 5 day 3 both add 8
                // within the same year. The shuffle runs after any extended regrouping.
                var seed = DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day;
                query_lst = query_lst.Shuffle(seed);
            }
            // The fallback returns an empty list whenever query_lst ends up null.
            return query_lst ?? new List<Vehicle>();
        }
    }
}
