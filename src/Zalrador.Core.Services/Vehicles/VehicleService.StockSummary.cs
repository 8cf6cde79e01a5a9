/*
 * Builds the data behind a filterable vehicle stock page: for each searchable attribute a list of
 * values with vehicle counts, headline totals, bucketed price, km, instalment and year choices,
 * and an echo of the current selections. Each attribute list comes from calling
 * GetStockFilteredDTO on a copy of the filters with that attribute's own property cleared, then
 * grouping the result. Headline totals count a base-filtered stock list and the caller's stock,
 * split on VehicleType "R" as separatesVehiclesFromVic and filters.vic direct. Year counts are
 * built before the minyear lookup reads them, and the min price list is re-sorted only after its
 * selected value is found.
 */
using Microsoft.Extensions.Logging;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Services.Financial;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalrador.Core.Services.Vehicles
{
    public partial class VehicleService : IVehicleService
    {
        /// <summary>
        /// Returns a StockSummaryDTO in which the stock argument feeds only the filtered counts
        /// (FilteredstockCount, IsPromoCount, FilteredBusinessCarCount and one warranty code 38
        /// count), while every list is rebuilt through GetStockFilteredDTO. Each of those queries
        /// passes filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams,
        /// onlyMotorCycles and applyScarcity unchanged, so these flags shape all lists alike. The
        /// slider flag switches the price lists from threshold buckets to a two-entry lower and
        /// upper bound.
        /// </summary>
        public StockSummaryDTO GetStockSummary(
          List<Vehicle> stock,
          FiltersDTO filters = null,
          bool slider = false,
          bool filterStockWithDealerPolicies = false,
          bool separatesVehiclesFromVic = false,
          List<PresetParameters> financialParams = null,
          bool onlyMotorCycles = false,
          bool applyScarcity = false)
        {
            // Filled section by section below; each list this method sets is a new list, except
            // that CarlineSummary becomes null when its query throws.
            StockSummaryDTO stockSummaryDto = new StockSummaryDTO();
            TextInfo textInfo = new CultureInfo("it-IT", false).TextInfo;
            FiltersDTO filtersDto = null;
            List<Vehicle> allStockVehicles = this.GetAllVehicles(true, false, filterStockWithDealerPolicies, onlyMotorCycles);
            // Totals not tied to any FiltersDTO: allVehicles passes false for the motorcycle flag
            // and allMotorCycles passes true, and both are read only by the All... counts set
            // after the per-branch totals.
            List<Vehicle> allVehicles = this.GetAllVehicles(true, false, filterStockWithDealerPolicies, false);
            List<Vehicle> allMotorCycles = this.GetAllVehicles(true, false, filterStockWithDealerPolicies, true);
            // Headline totals are counted on this list, filtered by _filtersBaseDTO rather than
            // the caller's filters, with no vehicle separation and no financial parameters.
            allStockVehicles = this.GetStockFilteredDTO(this._filtersBaseDTO, filterStockWithDealerPolicies, false, null, false, onlyMotorCycles, false);
            // ApplyScarcity runs with the key "priceup" when the caller asks for it or when the
            // APPLY_SCARCITY_FALLBACK_RULE member is set; the same key is the default reported in
            // LastSelectedOrderBy at the end.
            if (applyScarcity || this.APPLY_SCARCITY_FALLBACK_RULE)
                allStockVehicles = this.ApplyScarcity(allStockVehicles, "priceup");
            // A null filters becomes an empty FiltersDTO, so the Copy calls and the filters.vic
            // reads below can dereference it.
            if (filters == null)
                filters = new FiltersDTO();
            // Pattern for each attribute list from here to CampoLibero: copy the filters, clear
            // only the property belonging to this attribute, fetch the matching stock, group by
            // the attribute's field and count. Clearing the attribute's own selection lets its
            // other values stay listed with counts under all remaining filters; Code is the
            // placeholder "0" where the key has no separate code.
            filtersDto = filters.Copy().ClearProperty("brand");
            stockSummaryDto.BrandsSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.Brand).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key,
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            // Sorted by each style's position in orderBodyStyle, looked up in lower case, instead
            // of alphabetically; the grouping itself still compares the raw strings.
            filtersDto = filters.Copy().ClearProperty("bodystyle");
            stockSummaryDto.BodyStylesSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.BodyStyle).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key,
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => this.orderBodyStyle.IndexOf(o.Name.ToLower())).ToList();
            filtersDto = filters.Copy().ClearProperty("fuel");
            stockSummaryDto.FuelsSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.Fuel).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key,
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            // Model counts drop only the model selection, so a chosen brand still narrows which
            // models appear.
            filtersDto = filters.Copy().ClearProperty("model");
            stockSummaryDto.ModelsSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.Model).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key,
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("transmission");
            stockSummaryDto.TransmissionsSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.Transmission).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key,
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            // Years are grouped on RegistrationYear and sorted as strings; four-digit years come
            // out in numeric order this way.
            filtersDto = filters.Copy().ClearProperty("minyear");
            stockSummaryDto.YearsSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.RegistrationYear).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key.Value.ToString(),
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            // Turns per-year counts into running totals from the newest year down, so each entry
            // counts vehicles registered in that year or later. Example: 2019:3, 2020:5, 2021:2
            // becomes 2019:10, 2020:7, 2021:2. With fewer than two years there is nothing to add
            // up.
            if (stockSummaryDto.YearsSummary.Count >= 2)
            {
                int index = stockSummaryDto.YearsSummary.Count - 2;
                while (index >= 0)
                {
                    // Reads entry index + 1 after it has already been accumulated, which is what
                    // carries the total down to the oldest year.
                    stockSummaryDto.YearsSummary[index].Count += stockSummaryDto.YearsSummary[index + 1].Count;
                    --index;
                }
            }
            // Code repeats the emission class value instead of the placeholder "0".
            filtersDto = filters.Copy().ClearProperty("emissionclass");
            stockSummaryDto.EmissionClassSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.EmissionClass).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key,
                Code = s.Key,
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("bidsData");
            // Bids are counted per bid Name across all bids of all vehicles: a vehicle with two
            // bids of different names counts once in each entry, one with two bids of the same
            // name counts twice in that entry. Vehicles without BidsData or Bids are skipped.
            stockSummaryDto.BidsDataSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).Where(x => x.BidsData != null && x.BidsData.Bids != null).SelectMany(s => s.BidsData.Bids).GroupBy(g => g.Name).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key,
                Code = s.Key,
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("rentData");
            // Only vehicles that have RentData are counted, grouped by its Type.
            stockSummaryDto.RentDataSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).Where(x => x.RentData != null).GroupBy(g => g.RentData.Type).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key,
                Code = s.Key,
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("warrantycode");
            // Grouped on the pair WarrantyCode and Warranty, so one code seen with two different
            // descriptions yields two entries with the same Code.
            stockSummaryDto.WarrantySummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => new
            {
                WarrantyCode = g.WarrantyCode,
                Warranty = g.Warranty
            }).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key.Warranty,
                Code = s.Key.WarrantyCode.ToString(),
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("colourbase");
            // A null or empty ColourBase is labelled "Altro" in both Name and Code.
            stockSummaryDto.ColourBaseSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.ColourBase).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !string.IsNullOrEmpty(s.Key) ? s.Key : "Altro",
                Code = !string.IsNullOrEmpty(s.Key) ? s.Key : "Altro",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("usageTypeCode");
            // A null or empty usage type code is reported as an empty Name and Code.
            stockSummaryDto.UsageTypeCodeSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.UsageTypeCode).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !string.IsNullOrEmpty(s.Key) ? s.Key : "",
                Code = !string.IsNullOrEmpty(s.Key) ? s.Key : "",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("usageType");
            stockSummaryDto.UsageTypeSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.UsageType).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !string.IsNullOrEmpty(s.Key) ? s.Key : "",
                Code = !string.IsNullOrEmpty(s.Key) ? s.Key : "",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("carline");
            try
            {
                // Vehicles without a Carline are left out before grouping.
                stockSummaryDto.CarlineSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).Where(v => v.Carline != null).GroupBy(g => g.Carline).Select(s => new VehiclePropertySummaryDTO
                {
                    Name = s.Key,
                    Code = "0",
                    Count = s.Count()
                }).OrderBy(o => o.Name).ToList();
            }
            catch (Exception)
            {
                // Any exception from the carline query leaves CarlineSummary null instead of
                // failing the whole summary, so readers of this list must allow null.
                stockSummaryDto.CarlineSummary = null;
            }
            // Both the single status code and the status code list are cleared, so neither narrows
            // the status counts; entries are keyed on code plus description.
            filtersDto = filters.Copy().ClearProperty("statuscode").ClearProperty("statuscodeList");
            stockSummaryDto.StatusSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => new
            {
                StatusCode = g.StatusCode,
                StatusDescription = g.StatusDescription
            }).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key.StatusDescription,
                Code = s.Key.StatusCode.ToString(),
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("vehicletypes");
            // Raw VehicleType strings go through ToVehicleTypeEnum: Name is the enum member name
            // and Code its numeric value. Grouping is on the raw string, so two raw values mapping
            // to one member give two entries with the same Name and Code.
            stockSummaryDto.VehicleTypeSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => new
            {
                VehicleType = g.VehicleType
            }).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key.VehicleType.ToVehicleTypeEnum().ToString(),
                Code = ((int)s.Key.VehicleType.ToVehicleTypeEnum()).ToString(),
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("traction");
            // An empty traction is labelled "Altro"; Code stays "0" for every entry.
            stockSummaryDto.TractionSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.Traction).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !string.IsNullOrEmpty(s.Key) ? s.Key : "Altro",
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("claimablevat");
            // A key without a value is labelled "Altro", otherwise the key's ToString text is the
            // Name.
            stockSummaryDto.ClaimableVATSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.ClaimableVAT).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !s.Key.HasValue ? "Altro" : s.Key.ToString(),
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("isvatexcluded");
            stockSummaryDto.VATExcludedSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.IsVATExcluded).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !s.Key.HasValue ? "Altro" : s.Key.ToString(),
                Code = "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("haslesaphotos");
            // Only a true HasLESAPhotos gets "Foto Lesa" with Code "1"; false and a missing value
            // both get the other label and Code "0".
            stockSummaryDto.LESAPhotosSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.HasLESAPhotos).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key != true ? "No foto Lesa" : "Foto Lesa",
                Code = s.Key == true ? "1" : "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("haslesavideos");
            // Same true-only rule as the photo counts, applied to HasLESAVideos.
            stockSummaryDto.LESAVideosSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.HasLESAVideos).Select(s => new VehiclePropertySummaryDTO
            {
                Name = s.Key != true ? "No video Lesa" : "Video Lesa",
                Code = s.Key == true ? "1" : "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("location");
            // Keyed on LocationID plus Location; a missing name becomes "Altro" and a missing ID
            // gives Code "0".
            stockSummaryDto.LocationsSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => new
            {
                LocationID = g.LocationID,
                Location = g.Location
            }).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !string.IsNullOrEmpty(s.Key.Location) ? s.Key.Location : "Altro",
                Code = s.Key.LocationID?.ToString() ?? "0",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("modelYear");
            // A missing ModelYear is labelled "Altro" but gets an empty Code.
            stockSummaryDto.ModelYearSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.ModelYear).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !string.IsNullOrEmpty(s.Key) ? s.Key : "Altro",
                Code = s.Key ?? "",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("seats");
            // Seats without a value are labelled "Altro" with an empty Code.
            stockSummaryDto.SeatsSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).GroupBy(g => g.Seats).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !s.Key.HasValue ? "Altro" : s.Key.ToString(),
                Code = s.Key.HasValue ? s.Key.ToString() : "",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            filtersDto = filters.Copy().ClearProperty("campoLibero");
            // Vehicles with a null or empty CampoLibero are dropped before grouping.
            stockSummaryDto.CampoLiberoSummary = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity).Where(w => !string.IsNullOrEmpty(w.CampoLibero)).GroupBy(g => g.CampoLibero).Select(s => new VehiclePropertySummaryDTO
            {
                Name = !string.IsNullOrEmpty(s.Key) ? s.Key : "Altro",
                Code = !string.IsNullOrEmpty(s.Key) ? s.Key : "",
                Count = s.Count()
            }).OrderBy(o => o.Name).ToList();
            // Headline counts. With separatesVehiclesFromVic, filters.vic picks the side of the
            // VehicleType "R" split each total describes: without vic, types other than "R"; with
            // vic, only "R". Totals over allStockVehicles ignore the caller's filters, while the
            // filtered, promo and business counts use the stock argument.
            if (separatesVehiclesFromVic)
            {
                if (!filters.vic)
                {
                    // Warranty code 38 totals, then split by MacroUsageCode; ToLower makes the
                    // "usata", "km 0" and "nuova" matches case-insensitive.
                    stockSummaryDto.AllFordApprovedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType != "R");
                    stockSummaryDto.AllFordApprovedUsedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType != "R" && c.MacroUsageCode.ToLower() == "usata");
                    stockSummaryDto.AllFordApprovedKm0Count = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType != "R" && c.MacroUsageCode.ToLower() == "km 0");
                    stockSummaryDto.AllstockCount = allStockVehicles.Count(c => c.VehicleType != "R");
                    stockSummaryDto.AllstockNewCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "nuova" && c.VehicleType != "R");
                    stockSummaryDto.AllstockUsedCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "usata" && c.VehicleType != "R");
                    stockSummaryDto.AllstockKm0Count = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "km 0" && c.VehicleType != "R");
                    // Counts from the caller's stock on the same side of the "R" split;
                    // UsageTypeCode must equal "2" exactly and IsPromo must lower-case to "s".
                    stockSummaryDto.FilteredstockCount = stock.Count(c => c.VehicleType != "R");
                    stockSummaryDto.IsPromoCount = stock.Count(c => c.IsPromo.ToLower() == "s" && c.VehicleType != "R");
                    stockSummaryDto.FilteredBusinessCarCount = stock.Count(c => c.UsageTypeCode == "2" && c.VehicleType != "R");
                }
                else
                {
                    stockSummaryDto.AllFordApprovedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType == "R");
                    stockSummaryDto.AllFordApprovedUsedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType == "R" && c.MacroUsageCode.ToLower() == "usata");
                    stockSummaryDto.AllFordApprovedKm0Count = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType == "R" && c.MacroUsageCode.ToLower() == "km 0");
                    stockSummaryDto.AllstockCount = allStockVehicles.Count(c => c.VehicleType == "R");
                    stockSummaryDto.AllstockNewCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "nuova" && c.VehicleType == "R");
                    stockSummaryDto.AllstockUsedCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "usata" && c.VehicleType == "R");
                    stockSummaryDto.AllstockKm0Count = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "km 0" && c.VehicleType == "R");
                    stockSummaryDto.FilteredstockCount = stock.Count(c => c.VehicleType == "R");
                    stockSummaryDto.IsPromoCount = stock.Count(c => c.IsPromo.ToLower() == "s" && c.VehicleType == "R");
                    stockSummaryDto.FilteredBusinessCarCount = stock.Count(c => c.UsageTypeCode == "2" && c.VehicleType == "R");
                }
                // Set whatever filters.vic says: new-vehicle totals for both sides of the split,
                // and the warranty code 38 count over the caller's stock with no VehicleType
                // condition.
                stockSummaryDto.AllStockVehiclesNewCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "nuova" && c.VehicleType != "R");
                stockSummaryDto.AllStockVicNewCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "nuova" && c.VehicleType == "R");
                stockSummaryDto.FordApprovedCount = stock.Count(c => c.WarrantyCode.GetValueOrDefault() == 38);
            }
            else
            {
                if (!filters.vic)
                {
                    // Without separation and without vic, totals carry no VehicleType condition,
                    // and the warranty code 38 count here comes from allStockVehicles rather than
                    // from stock.
                    stockSummaryDto.AllstockCount = allStockVehicles.Count();
                    stockSummaryDto.AllstockNewCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "nuova");
                    stockSummaryDto.AllstockUsedCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "usata");
                    stockSummaryDto.AllstockKm0Count = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "km 0");
                    stockSummaryDto.FilteredstockCount = stock.Count();
                    stockSummaryDto.FordApprovedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38);
                    stockSummaryDto.AllFordApprovedUsedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.MacroUsageCode.ToLower() == "usata");
                    stockSummaryDto.AllFordApprovedKm0Count = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.MacroUsageCode.ToLower() == "km 0");
                    stockSummaryDto.FilteredBusinessCarCount = stock.Count(c => c.UsageTypeCode == "2");
                }
                else
                {
                    // With vic, the new, used and km 0 totals leave out warranty code 38 vehicles
                    // while AllstockCount does not, so those three need not add up to it.
                    stockSummaryDto.AllstockCount = allStockVehicles.Count(c => c.VehicleType == "R");
                    stockSummaryDto.AllstockNewCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "nuova" && c.VehicleType == "R" && c.WarrantyCode.GetValueOrDefault() != 38);
                    stockSummaryDto.AllstockUsedCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "usata" && c.VehicleType == "R" && c.WarrantyCode.GetValueOrDefault() != 38);
                    stockSummaryDto.AllstockKm0Count = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "km 0" && c.VehicleType == "R" && c.WarrantyCode.GetValueOrDefault() != 38);
                    stockSummaryDto.FilteredstockCount = stock.Count(c => c.VehicleType == "R");
                    stockSummaryDto.FordApprovedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType == "R");
                    stockSummaryDto.AllFordApprovedUsedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType == "R" && c.MacroUsageCode.ToLower() == "usata");
                    stockSummaryDto.AllFordApprovedKm0Count = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType == "R" && c.MacroUsageCode.ToLower() == "km 0");
                    stockSummaryDto.FilteredBusinessCarCount = stock.Count(c => c.UsageTypeCode == "2" && c.VehicleType == "R");
                }
                // In this branch the promo count uses the whole stock argument whatever
                // filters.vic says.
                stockSummaryDto.IsPromoCount = stock.Count(c => c.IsPromo.ToLower() == "s");
            }
            // A non-empty vehicletypes selection replaces most totals from both branches with
            // counts limited to the types GetVehicleTypes returns; the warranty code 38 used and
            // km 0 totals, the other warranty code 38 count and the two new-vehicle split totals
            // keep their earlier values. If GetVehicleTypes returns nothing, no total changes.
            if (filters != null && filters.vehicletypes != null && filters.vehicletypes.Count > 0)
            {
                List<string> vehicletypeschar = filters.GetVehicleTypes();
                if (vehicletypeschar != null && vehicletypeschar.Count > 0)
                {
                    stockSummaryDto.AllFordApprovedCount = allStockVehicles.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && vehicletypeschar.Contains(c.VehicleType));
                    stockSummaryDto.AllstockCount = allStockVehicles.Count(c => vehicletypeschar.Contains(c.VehicleType));
                    stockSummaryDto.AllstockNewCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "nuova" && vehicletypeschar.Contains(c.VehicleType));
                    stockSummaryDto.AllstockUsedCount = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "usata" && vehicletypeschar.Contains(c.VehicleType));
                    stockSummaryDto.AllstockKm0Count = allStockVehicles.Count(c => c.MacroUsageCode.ToLower() == "km 0" && vehicletypeschar.Contains(c.VehicleType));
                    stockSummaryDto.FilteredstockCount = stock.Count(c => vehicletypeschar.Contains(c.VehicleType));
                    stockSummaryDto.IsPromoCount = stock.Count(c => c.IsPromo.ToLower() == "s" && vehicletypeschar.Contains(c.VehicleType));
                    stockSummaryDto.FilteredBusinessCarCount = stock.Count(c => c.UsageTypeCode == "2" && vehicletypeschar.Contains(c.VehicleType));
                }
            }
            // Totals over the lists fetched without any FiltersDTO; the branches above do not
            // touch them.
            stockSummaryDto.AllStockVehiclesCount = allVehicles.Count(c => c.VehicleType != "R");
            stockSummaryDto.AllVicCount = allVehicles.Count(c => c.VehicleType == "R");
            stockSummaryDto.AllStockBusinessCarCount = allVehicles.Count(c => c.UsageTypeCode == "2");
            stockSummaryDto.AllStockMotorCyclesCount = allMotorCycles.Count();
            // Scratch count shared by the price loops; each loop assigns it inside its condition
            // before reading it.
            int priceCount = 0;
            // Price thresholds in ascending order. The max-price loop starts after the leading 0,
            // and in slider mode a snapping result of 0 is treated as having found no usable
            // threshold.
            int[] maxPricesShowed = new int[]
            {
                0,
                10000,
                20000,
                30000,
                40000,
                50000,
                60000,
                70000,
                100000,
                150000,
                200000,
                300000,
                500000
            };
            // Same values as maxPricesShowed; only the non-slider min-price loop reads it.
            int[] minPricesShowed = new int[]
            {
                0,
                10000,
                20000,
                30000,
                40000,
                50000,
                60000,
                70000,
                100000,
                150000,
                200000,
                300000,
                500000
            };
            double? lastSelectedMaxPrice = null;
            // Price caps are worked out on stock matching every filter except maxprice, so the
            // offered caps do not shrink to the current choice.
            filtersDto = filters?.Copy().ClearProperty("maxprice");
            List<Vehicle> allStockForMaxPrices = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity);
            // Slider mode returns exactly two entries, lower bound then upper bound, each with
            // Count 0.
            if (slider)
            {
                stockSummaryDto.MaxPriceSummary = new List<VehiclePropertySummaryDTO>();
                if (allStockForMaxPrices.Count() > 0)
                {
                    double? maxPriceAllStock = allStockForMaxPrices.Max(v => v.SalePrice);
                    // Snaps the highest price up to the first threshold at or above it, e.g.
                    // 23,500 becomes 30000. FirstOrDefault yields 0 when no threshold is high
                    // enough (above 500000) and also when the highest price is 0 or missing, and
                    // each of these is shown as 500000.
                    maxPriceAllStock = maxPricesShowed.FirstOrDefault(i => i >= maxPriceAllStock);
                    if (maxPriceAllStock == 0.0)
                        maxPriceAllStock = 500000.0;
                    double minPriceAllStock = allStockForMaxPrices.Min(v => v.SalePrice).Value;
                    // Snaps the lowest price down to the last threshold at or below it, e.g.
                    // 12,800 becomes 10000; a lowest price under 10000 snaps to 0 and is then
                    // shown as 10000.
                    minPriceAllStock = maxPricesShowed.LastOrDefault(i => i <= minPriceAllStock);
                    if (minPriceAllStock == 0.0)
                        minPriceAllStock = 10000.0;
                    stockSummaryDto.MaxPriceSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = minPriceAllStock.ToCustomNumeric(),
                        Code = minPriceAllStock.ToString(),
                        Count = 0
                    });
                    stockSummaryDto.MaxPriceSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = maxPriceAllStock.ToCustomNumeric(),
                        Code = maxPriceAllStock.ToString(),
                        Count = 0
                    });
                    // In slider mode the raw maxprice is echoed back, not snapped to a threshold.
                    lastSelectedMaxPrice = filters?.maxprice;
                }
                else
                {
                    // No matching vehicles: two zero entries keep the two-entry shape, and the
                    // selected cap is reported as 0.
                    stockSummaryDto.MaxPriceSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = "0",
                        Code = "0",
                        Count = 0
                    });
                    stockSummaryDto.MaxPriceSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = "0",
                        Code = "0",
                        Count = 0
                    });
                    lastSelectedMaxPrice = 0.0;
                }
            }
            else
            {
                stockSummaryDto.MaxPriceSummary = new List<VehiclePropertySummaryDTO>();
                // Cumulative buckets: each threshold from 10000 up gets the count of vehicles
                // priced at or below it, empty buckets are skipped, and the loop stops at the
                // first threshold covering every vehicle. Example: prices 8000, 15000, 42000 give
                // 10000:1, 20000:2, 30000:2, 40000:2, 50000:3. A vehicle with no SalePrice never
                // compares true, so then the stop is never reached.
                for (int i = 1; i < maxPricesShowed.Length; ++i)
                {
                    if ((priceCount = allStockForMaxPrices.Count(v => v.SalePrice <= maxPricesShowed[i])) > 0)
                    {
                        stockSummaryDto.MaxPriceSummary.Add(new VehiclePropertySummaryDTO()
                        {
                            Name = maxPricesShowed[i].ToCustomNumeric(),
                            Code = maxPricesShowed[i].ToString(),
                            Count = priceCount
                        });
                        if (priceCount == allStockForMaxPrices.Count)
                            break;
                    }
                }
                if (filters != null)
                {
                    if (filters.maxprice.HasValue)
                    {
                        // Rounds the chosen cap up to the first listed threshold at or above it,
                        // e.g. maxprice 25000 with the list above selects 30000; a cap above every
                        // listed threshold leaves lastSelectedMaxPrice null.
                        VehiclePropertySummaryDTO selectedMaxPrice = stockSummaryDto.MaxPriceSummary.FirstOrDefault(s => double.Parse(s.Code) >= filters.maxprice.Value);
                        if (selectedMaxPrice != null)
                            lastSelectedMaxPrice = double.Parse(selectedMaxPrice.Code);
                    }
                }
            }
            double? lastSelectedMinPrice = null;
            // Same approach for the lower bound, on stock matching every filter except minprice.
            filtersDto = filters?.Copy().ClearProperty("minprice");
            List<Vehicle> allStockForMinPrices = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity);
            if (slider)
            {
                stockSummaryDto.MinPriceSummary = new List<VehiclePropertySummaryDTO>();
                if (allStockForMinPrices.Count() > 0)
                {
                    // Same snapping as the max-price slider, applied to the stock without the
                    // minprice filter.
                    double? maxPriceAllStock = allStockForMinPrices.Max(v => v.SalePrice);
                    maxPriceAllStock = maxPricesShowed.FirstOrDefault(i => i >= maxPriceAllStock);
                    if (maxPriceAllStock == 0.0)
                        maxPriceAllStock = 500000.0;
                    double minPriceAllStock = allStockForMinPrices.Min(v => v.SalePrice).Value;
                    minPriceAllStock = maxPricesShowed.LastOrDefault(i => i <= minPriceAllStock);
                    if (minPriceAllStock == 0.0)
                        minPriceAllStock = 10000.0;
                    stockSummaryDto.MinPriceSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = minPriceAllStock.ToCustomNumeric(),
                        Code = minPriceAllStock.ToString(),
                        Count = 0
                    });
                    stockSummaryDto.MinPriceSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = maxPriceAllStock.ToCustomNumeric(),
                        Code = maxPriceAllStock.ToString(),
                        Count = 0
                    });
                    // The raw minprice is echoed back, as in the max-price slider.
                    lastSelectedMinPrice = filters?.minprice;
                }
                else
                {
                    stockSummaryDto.MinPriceSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = "0",
                        Code = "0",
                        Count = 0
                    });
                    stockSummaryDto.MinPriceSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = "0",
                        Code = "0",
                        Count = 0
                    });
                    lastSelectedMinPrice = 0.0;
                }
            }
            else
            {
                stockSummaryDto.MinPriceSummary = new List<VehiclePropertySummaryDTO>();
                // Walks thresholds from 500000 down to 0, counting vehicles priced at or above
                // each, skipping empty ones and stopping once every vehicle is covered; index 0 is
                // included so threshold 0 can close the list. Example: prices 8000, 15000, 42000
                // give 40000:1, 30000:1, 20000:1, 10000:2, 0:3, in that descending order.
                for (int i = minPricesShowed.Length - 1; i >= 0; --i)
                {
                    if ((priceCount = allStockForMinPrices.Count(v => v.SalePrice >= minPricesShowed[i])) > 0)
                    {
                        stockSummaryDto.MinPriceSummary.Add(new VehiclePropertySummaryDTO()
                        {
                            Name = minPricesShowed[i].ToCustomNumeric(),
                            Code = minPricesShowed[i].ToString(),
                            Count = priceCount
                        });
                        if (priceCount == allStockForMinPrices.Count)
                            break;
                    }
                }
                if (filters != null)
                {
                    if (filters.minprice.HasValue)
                    {
                        // Runs while the list is still descending, so the first entry at or below
                        // minprice is the largest threshold not above it: minprice 25000 selects
                        // 20000. Done after the ascending sort below, it would pick the smallest
                        // threshold instead.
                        VehiclePropertySummaryDTO selectedMinPrice = stockSummaryDto.MinPriceSummary.FirstOrDefault(s => double.Parse(s.Code) <= filters.minprice.Value);
                        if (selectedMinPrice != null)
                            lastSelectedMinPrice = double.Parse(selectedMinPrice.Code);
                    }
                }
                // Only now is the list put in ascending order, e.g. 0:3, 10000:2, 20000:1,
                // 30000:1, 40000:1.
                stockSummaryDto.MinPriceSummary = stockSummaryDto.MinPriceSummary.OrderBy(x => int.Parse(x.Code)).ToList();
            }
            int kmCount = 0;
            // Km thresholds, used only with the cumulative pattern of the non-slider max price;
            // there is no slider variant for km.
            int[] maxKmsShowed = new int[]
            {
                0,
                10000,
                20000,
                30000,
                40000,
                50000,
                60000,
                70000,
                80000,
                90000,
                100000,
                150000,
                200000,
                300000,
                500000
            };
            double? lastSelectedMaxKm = null;
            stockSummaryDto.MaxKmSummary = new List<VehiclePropertySummaryDTO>();
            // Km caps come from stock matching every filter except maxkm.
            filtersDto = filters?.Copy().ClearProperty("maxkm");
            List<Vehicle> allStockForMaxKM = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity);
            // Each threshold from 10000 up counts vehicles with Km at or below it; empty buckets
            // are skipped and the loop stops at the first threshold covering all vehicles.
            for (int i = 1; i < maxKmsShowed.Length; ++i)
            {
                if ((kmCount = allStockForMaxKM.Count(v => v.Km <= maxKmsShowed[i])) > 0)
                {
                    stockSummaryDto.MaxKmSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = maxKmsShowed[i].ToCustomNumeric(),
                        Code = maxKmsShowed[i].ToString(),
                        Count = kmCount
                    });
                    if (kmCount == allStockForMaxKM.Count)
                        break;
                }
            }
            if (filters != null)
            {
                if (filters.maxkm.HasValue)
                {
                    // Rounds the chosen km cap up to a listed threshold, e.g. maxkm 45000 selects
                    // 50000 when that bucket is present; otherwise lastSelectedMaxKm stays null.
                    VehiclePropertySummaryDTO selectedMaxKm = stockSummaryDto.MaxKmSummary.FirstOrDefault(s => double.Parse(s.Code) >= filters.maxkm.Value);
                    if (selectedMaxKm != null)
                        lastSelectedMaxKm = double.Parse(selectedMaxKm.Code);
                }
            }
            double? lastSelectedMinYear = null;
            if (filters != null)
            {
                if (filters.minyear.HasValue)
                {
                    // Reads YearsSummary after it became cumulative and picks the first listed
                    // year at or after minyear, parsing the year from Name. Example: minyear 2018
                    // with 2019 to 2021 listed selects 2019.
                    VehiclePropertySummaryDTO selectedMinYear = stockSummaryDto.YearsSummary.FirstOrDefault(s => double.Parse(s.Name) >= filters.minyear.Value);
                    if (selectedMinYear != null)
                        lastSelectedMinYear = double.Parse(selectedMinYear.Name);
                }
            }
            int rataCount = 0;
            // Monthly instalment thresholds from 100 to 800 in steps of 50; the leading 0 is
            // skipped by the loop.
            int[] maxRataShowed = new int[]
            {
                0,
                100,
                150,
                200,
                250,
                300,
                350,
                400,
                450,
                500,
                550,
                600,
                650,
                700,
                750,
                800
            };
            stockSummaryDto.MaxRataSummary = new List<VehiclePropertySummaryDTO>();
            // Instalment caps come from stock matching every filter except importRata.
            filtersDto = filters?.Copy().ClearProperty("importRata");
            List<Vehicle> allStockForMaxRata = this.GetStockFilteredDTO(filtersDto, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity);
            for (int i = 1; i < maxRataShowed.Length; ++i)
            {
                // A vehicle counts under a threshold when its MonthlyPayment is positive and
                // within it, or failing that when a positive PF_ValoreRata is within it. Example:
                // MonthlyPayment 400 with PF_ValoreRata 180 counts from the 200 bucket on.
                // Vehicles with neither value positive are never counted, so the early stop needs
                // every vehicle to carry one.
                if ((rataCount = allStockForMaxRata.Count(v =>
                {
                    if (v.MonthlyPayment > 0.0 && v.MonthlyPayment <= maxRataShowed[i])
                        return true;
                    if (v.PF_ValoreRata > 0f)
                        return v.PF_ValoreRata <= maxRataShowed[i];
                    return false;
                })) > 0)
                {
                    stockSummaryDto.MaxRataSummary.Add(new VehiclePropertySummaryDTO()
                    {
                        Name = maxRataShowed[i].ToCustomNumeric(),
                        Code = maxRataShowed[i].ToString(),
                        Count = rataCount
                    });
                    if (rataCount == allStockForMaxRata.Count)
                        break;
                }
            }
            // Registration year range over stock fetched with an empty FiltersDTO, so it reflects
            // none of the caller's selections, only the flags passed through.
            List<Vehicle> allStockForYears = this.GetStockFilteredDTO(new FiltersDTO(), filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, false, onlyMotorCycles, applyScarcity);
            stockSummaryDto.YearsRangeSummary = new List<VehiclePropertySummaryDTO>();
            // Two entries, earliest then latest registration year, or two zero entries when
            // nothing matches.
            if (allStockForYears.Count() > 0)
            {
                double minYear = allStockForYears.Min(v => v.RegistrationYear).Value;
                double maxYear = allStockForYears.Max(v => v.RegistrationYear).Value;
                stockSummaryDto.YearsRangeSummary.Add(new VehiclePropertySummaryDTO()
                {
                    Name = minYear.ToString(),
                    Code = minYear.ToString(),
                    Count = 0
                });
                stockSummaryDto.YearsRangeSummary.Add(new VehiclePropertySummaryDTO()
                {
                    Name = maxYear.ToString(),
                    Code = maxYear.ToString(),
                    Count = 0
                });
            }
            else
            {
                stockSummaryDto.YearsRangeSummary.Add(new VehiclePropertySummaryDTO()
                {
                    Name = "0",
                    Code = "0",
                    Count = 0
                });
                stockSummaryDto.YearsRangeSummary.Add(new VehiclePropertySummaryDTO()
                {
                    Name = "0",
                    Code = "0",
                    Count = 0
                });
            }
            // Echo of the current selections; text selections that are null are returned as an
            // empty string.
            if (filters != null)
            {
                // When none of new, used or km 0 is chosen, all stock types count as selected.
                stockSummaryDto.IsAllStockTypeSelected = !filters.newvehicles && !filters.usedvehicles && !filters.km0;
                stockSummaryDto.IsNewTypeSelected = filters.newvehicles;
                stockSummaryDto.IsUsedTypeSelected = filters.usedvehicles;
                stockSummaryDto.IsKm0Selected = filters.km0;
                stockSummaryDto.IsPromoSelected = filters.promo;
                stockSummaryDto.IsFordAppovedSelected = filters.fordapproved;
                stockSummaryDto.IsVicSelected = filters.vic;
                stockSummaryDto.IsOnlyWithPhotoSelected = filters.onlywithphoto;
                stockSummaryDto.IsYoungDriversFitsSelected = filters.youngdriversfits;
                stockSummaryDto.IsContoVenditaSelected = filters.ContoVendita;
                // Business counts as selected through either the businesscar flag or usage type
                // code "2"; LastSelectedUsageTypeCode below likewise becomes "2" whenever
                // businesscar is set.
                stockSummaryDto.IsBusinessSelected = filters.businesscar || filters.usageTypeCode == "2";
                stockSummaryDto.IsRaceCarSelected = filters.racecar;
                stockSummaryDto.IsEcoSelected = filters.eco;
                // Taken from the onlyMotorCycles argument, not from filters.
                stockSummaryDto.IsMotorCyclesSelected = onlyMotorCycles;
                stockSummaryDto.IsLESAPhotosSelected = filters.haslesaphotos;
                stockSummaryDto.IsLESAVideosSelected = filters.haslesavideos;
                stockSummaryDto.LastSelectedBodyStyle = filters.bodystyle ?? "";
                stockSummaryDto.LastSelectedBrand = filters.brand ?? "";
                stockSummaryDto.LastSelectedModel = filters.model ?? "";
                stockSummaryDto.LastSelectedFuel = filters.fuel ?? "";
                stockSummaryDto.LastSelectedTransmission = filters.transmission ?? "";
                // Min year and max km are returned as strings of the snapped values, while the two
                // price selections below stay nullable numbers.
                stockSummaryDto.LastSelectedMinYear = lastSelectedMinYear.HasValue ? lastSelectedMinYear.Value.ToString() : "";
                stockSummaryDto.LastSelectedMaxKm = lastSelectedMaxKm.HasValue ? lastSelectedMaxKm.Value.ToString() : "";
                stockSummaryDto.LastSelectedMaxPrice = lastSelectedMaxPrice;
                stockSummaryDto.LastSelectedMinPrice = lastSelectedMinPrice;
                // Defaults to "priceup", the same key used for the scarcity call at the start.
                stockSummaryDto.LastSelectedOrderBy = filters.orderby ?? "priceup";
                stockSummaryDto.LastSelectedEmissionClass = filters.emissionclass ?? "";
                stockSummaryDto.LastSelectedBidsData = filters.bidsData ?? "";
                stockSummaryDto.LastSelectedRentData = filters.rentData ?? "";
                stockSummaryDto.LastSelectedWarrantyCode = filters.warrantycode;
                stockSummaryDto.LastSelectedColourBase = filters.colourbase ?? "";
                stockSummaryDto.LastSelectedUsageTypeCode = !filters.businesscar ? (filters.usageTypeCode ?? "") : "2";
                stockSummaryDto.LastSelectedUsageType = filters.usageType ?? "";
                stockSummaryDto.LastSelectedDoors = filters.doors;
                stockSummaryDto.LastSelectedSeats = filters.seats;
                stockSummaryDto.LastSelectedRata = filters.importRata;
                stockSummaryDto.LastSelectedCarline = filters.carline ?? "";
                stockSummaryDto.LastSelectedStatusCode = filters.statuscode;
                stockSummaryDto.LastSelectedStatusCodeList = filters.statuscodeList;
                stockSummaryDto.LastSelectedVehicleTypes = filters.vehicletypes;
                stockSummaryDto.LastSelectedClaimableVAT = filters.claimablevat;
                stockSummaryDto.LastSelectedVATExcluded = filters.isvatexcluded;
                stockSummaryDto.LastSelectedTraction = filters.traction ?? "";
                stockSummaryDto.LastSelectedPromoLabel = filters.promolabel ?? "";
                stockSummaryDto.LastSelectedLocation = filters.location ?? "";
                stockSummaryDto.LastSelectedModelYear = filters.modelYear ?? "";
                stockSummaryDto.LastSelectedMinYearRange = filters.minyearrange;
                stockSummaryDto.LastSelectedMaxYearRange = filters.maxyearrange;
                stockSummaryDto.LastSelectedCampoLibero = filters.campoLibero ?? "";
            }
            return stockSummaryDto;
        }
    }
}
