/*
 * Picks a small set of vehicles for display, such as a showcase or promo strip. It loads the
 * stock, keeps only vehicles with a known brand and at least one image, and can apply scarcity. It
 * then splits the stock into three pools: Ford promos, other promos and non-promo vehicles, and
 * sorts each pool the same way. It can either draw a random mix of brands from the non-promo pool,
 * or fill from the Ford promos first, then other promos, then non-promo vehicles.
 */
using Zalrador.Core.Data.Models;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;

namespace Zalrador.Core.Services.Vehicles;

public partial class VehicleService : IVehicleService
{
    public List<Vehicle> GetSampleVehicles(int quantity = 8, string macroUsageCode = "usata", bool iscommercial = false, bool mixVehicle = false, bool ispromo = false, OrderBy orderBy = OrderBy.LastUpdateDesc, bool onlyMotorCycles = false, bool applyScarcicty = false, bool filterStockWithDealerPolicies = false)
    {
        List<Vehicle> result = null;

        List<Vehicle> vehiclesList = this.GetAllVehicles(true, false, filterStockWithDealerPolicies, onlyMotorCycles);
        vehiclesList = vehiclesList.Where(v => v.Brand != "n.d." && v.ImagesCount > 0).ToList(); // hides vehicles without images

        // Scarcity also runs whenever the class-wide fallback flag is set, even if the caller
        // passed false.
        if (applyScarcicty || this.APPLY_SCARCITY_FALLBACK_RULE) vehiclesList = this.ApplyScarcity(vehiclesList, "priceup");

        var qrs = vehiclesList.AsQueryable();
        // A vehicle whose IsPromo is null or empty falls in none of the three pools. The Ford test
        // ignores case.
        var qrspromo = qrs.Where(w => !string.IsNullOrEmpty(w.IsPromo) && w.IsPromo != "N" && w.Brand.ToLower() != "ford");
        var qrsford = qrs.Where(w => !string.IsNullOrEmpty(w.IsPromo) && w.IsPromo != "N" && w.Brand.ToLower() == "ford");
        qrs = qrs.Where(w => w.IsPromo == "N");

        // The usage and commercial filters narrow only the non-promo pool. Promo picks ignore
        // them.
        if (!string.IsNullOrWhiteSpace(macroUsageCode))
            qrs = qrs.Where(v => v.MacroUsageCode == macroUsageCode);

        if (iscommercial)
            qrs = qrs.Where(v => v.VehicleType == "R");

        switch (orderBy)
        {
            case OrderBy.PriceAsc:
                qrs = qrs.OrderBy(v => v.SalePrice);
                qrspromo = qrspromo.OrderBy(v => v.SalePrice);
                qrsford = qrsford.OrderBy(v => v.SalePrice);
                break;
            case OrderBy.PriceDesc:
                qrs = qrs.OrderByDescending(v => v.SalePrice);
                qrspromo = qrspromo.OrderByDescending(v => v.SalePrice);
                qrsford = qrsford.OrderByDescending(v => v.SalePrice);
                break;
            case OrderBy.KmAsc:
                qrs = qrs.OrderBy(v => v.Km);
                qrspromo = qrspromo.OrderBy(v => v.Km);
                qrsford = qrsford.OrderBy(v => v.Km);
                break;
            case OrderBy.KmDesc:
                qrs = qrs.OrderByDescending(v => v.Km);
                qrspromo = qrspromo.OrderByDescending(v => v.Km);
                qrsford = qrsford.OrderByDescending(v => v.Km);
                break;
            case OrderBy.Alfabetic:
                qrs = qrs.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                qrspromo = qrspromo.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                qrsford = qrsford.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                break;
            case OrderBy.AlfabeticDesc:
                qrs = qrs.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                qrspromo = qrspromo.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                qrsford = qrsford.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                break;
            case OrderBy.LastUpdateAsc:
                qrs = qrs.OrderBy(v => v.LastUpdate);
                qrspromo = qrspromo.OrderBy(v => v.LastUpdate);
                qrsford = qrsford.OrderBy(v => v.LastUpdate);
                break;
            case OrderBy.LastUpdateDesc:
                qrs = qrs.OrderByDescending(v => v.LastUpdate);
                qrspromo = qrspromo.OrderByDescending(v => v.LastUpdate);
                qrsford = qrsford.OrderByDescending(v => v.LastUpdate);
                break;
            // Any unlisted OrderBy value sorts by ascending price.
            default:
                qrs = qrs.OrderBy(v => v.SalePrice);
                qrspromo = qrspromo.OrderBy(v => v.SalePrice);
                qrsford = qrsford.OrderBy(v => v.SalePrice);
                break;
        }

        // Needs at least two brands in the pool. Shuffling with Guid.NewGuid discards the sort
        // order chosen above.
        if (mixVehicle && quantity > 1)
        {
            if (qrs.Select(s => s.Brand).ToList().Distinct().Count() > 1)
            {
                // For example, quantity 8 gives 4 and 4, and quantity 5 gives 2 then 3.
                int Q1 = quantity / 2; int Q2 = quantity - Q1;
                result = qrs.OrderBy(o => Guid.NewGuid()).Take(Q1).ToList();

                // If the first random half already spans brands, it is topped up with unpicked
                // vehicles of any brand.
                if (result.Select(s => s.Brand).ToList().Distinct().Count() > 1)
                    result.AddRange(qrs.Where(w => !result.Contains(w)).OrderBy(o => Guid.NewGuid()).Take(Q2).ToList());

                // Adds up to Q2 more vehicles whose brand differs from the first one picked. The
                // list can then grow past quantity, and the last line trims it.
                var resbrand = result.Select(s => s.Brand).Distinct().FirstOrDefault();
                result.AddRange(qrs.Where(w => w.Brand != resbrand && !result.Contains(w)).OrderBy(o => Guid.NewGuid()).Take(Q2).ToList());
            }
        }

        // Promo mode replaces any mixed result. For example, with quantity 8, 3 Ford promos and 2
        // other promos, it yields 3 + 2 + 3 non-promo vehicles.
        if (ispromo)
        {
            if (qrsford.Count() >= quantity)
            {
                result = qrsford.Take(quantity).ToList();
            }
            else
            {
                result = qrsford.ToList();
                result.AddRange(qrspromo.Take(quantity - qrsford.Count()).ToList());

                if (result.Count < quantity)
                    result.AddRange(qrs.Take(quantity - result.Count).ToList());
            }
        }

        // With no mix or promo result, the sorted non-promo pool is used.
        qrs = (result != null) ? result.AsQueryable() : qrs.Take(quantity);

        return qrs.Take(quantity).ToList();
    }
}
