/*
 * Selects vehicles to show as promotions, turns search filters into Italian display text, computes
 * distances between coordinates and clears cached entries. GetVehiclesOnPromotion loads the stock
 * through GetAllVehicles, narrows it, puts promos of the priority brand ahead of other promos and,
 * if asked, tops the list up with non-promo vehicles. FiltersParametersToString builds one
 * space-joined phrase, while FiltersParametersToDictionary always returns all sixteen keys, with
 * an empty string for each filter that is not set. ClearVehiclesCache gets its keys from
 * GetAllMemoryCacheKeys, so it removes entries only when the injected cache is a
 * CacheHttpServices.
 */
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Data;
using Zalrador.Core.Data.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace Zalrador.Core.Services.Vehicles
{
	public partial class VehicleService : IVehicleService
	{
		/*************************************************************************************************
		*													 PROMOS
		*************************************************************************************************/
		public List<Vehicle> GetVehiclesOnPromotion(int take = 8, string macroUsageCode = "usata", bool iscommercial = false, OrderBy orderBy = OrderBy.LatestDesc, bool onlyMotorCycles = false,
			bool applyScarcicty = false, bool filterStockWithDealerPolicies = false,
			string priorityOnBrand = "", bool tryToFillSequence = false)
		{
			List<Vehicle> items = null;
			var vehs = GetAllVehicles(true, false, filterStockWithDealerPolicies, onlyMotorCycles);
			// Vehicles with brand "n.d." (an exact, case-sensitive match) or with no images are
			// never offered, whatever the other arguments.
			var result = vehs.Where(v => v.Brand != "n.d." && v.ImagesCount > 0).ToList();
			// Scarcity is applied whenever the caller asks for it or the class-level
			// APPLY_SCARCITY_FALLBACK_RULE is set, so the argument alone cannot turn it off.
			if (applyScarcicty || APPLY_SCARCITY_FALLBACK_RULE)
			{
				result = ApplyScarcity(result, "priceup");
			}
			// The queryable wraps the in-memory list, so each Count or ToList below runs the
			// filters again over that list.
			IQueryable<Vehicle> q = result.AsQueryable();
			if (!String.IsNullOrWhiteSpace(macroUsageCode))
			{
				q = q.Where(v => v.MacroUsageCode == macroUsageCode);
			}
			if (iscommercial)
			{
				q = q.Where(v => v.VehicleType == "R");
			}
			// The two queries split promos (IsPromo "s", any case) by brand, comparing the
			// lowercased brand with priorityOnBrand as given, so a mixed-case priorityOnBrand
			// matches nothing here.
			var qTmp = q.Where(v => (!String.IsNullOrEmpty(v.IsPromo) && v.IsPromo.ToLower()=="s" && v.Brand.ToLower() != priorityOnBrand)); 
			var qTmpPrioritary = q.Where(v => (!String.IsNullOrEmpty(v.IsPromo) && v.IsPromo.ToLower() == "s" && v.Brand.ToLower() == priorityOnBrand)); 
			// Both groups get the same ordering, and any value not listed falls back to ascending
			// price.
			switch (orderBy)
			{
				case OrderBy.PriceAsc:
					qTmp = qTmp.OrderBy(v => v.SalePrice);
					qTmpPrioritary = qTmpPrioritary.OrderBy(v => v.SalePrice);
					break;
				case OrderBy.PriceDesc:
					qTmp = qTmp.OrderByDescending(v => v.SalePrice);
					qTmpPrioritary = qTmpPrioritary.OrderByDescending(v => v.SalePrice);
					break;
				case OrderBy.KmAsc:
					qTmp = qTmp.OrderBy(v => v.Km);
					qTmpPrioritary = qTmpPrioritary.OrderBy(v => v.Km);
					break;
				case OrderBy.KmDesc:
					qTmp = qTmp.OrderByDescending(v => v.Km);
					qTmpPrioritary = qTmpPrioritary.OrderByDescending(v => v.Km);
					break;
				case OrderBy.BrandModelAsc:
					qTmp = qTmp.OrderBy(v => v.Brand).ThenBy(v => v.Model);
					qTmpPrioritary = qTmpPrioritary.OrderBy(v => v.Brand).ThenBy(v => v.Model);
					break;
				case OrderBy.BrandModelDesc:
					qTmp = qTmp.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
					qTmpPrioritary = qTmpPrioritary.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
					break;
				case OrderBy.Latest:
					qTmp = qTmp.OrderBy(v => v.LastUpdate);
					qTmpPrioritary = qTmpPrioritary.OrderBy(v => v.LastUpdate);
					break;
				case OrderBy.LatestDesc:
					qTmp = qTmp.OrderByDescending(v => v.LastUpdate);
					qTmpPrioritary = qTmpPrioritary.OrderByDescending(v => v.LastUpdate);
					break;
				default:
					qTmp = qTmp.OrderBy(v => v.SalePrice);
					qTmpPrioritary = qTmpPrioritary.OrderBy(v => v.SalePrice);
					break;
			}
			// Example: take 8 with 3 priority-brand promos gives those 3 followed by the first 5
			// other promos; with 10 priority promos only the first 8 are returned.
			if(qTmpPrioritary.Count() >= take) {
				items = qTmpPrioritary.Take(take).ToList();
			}
			else {
				items = qTmpPrioritary.ToList();
				items.AddRange(qTmp.Take(take - qTmpPrioritary.Count()).ToList());
			}
			// The fill draws from q, so it keeps the usage-code and commercial filters but ignores
			// orderBy and returns vehicles in list order.
			if (items.Count < take && tryToFillSequence) /*Fill in the missing sequence with non-promo*/
			{
				if (!String.IsNullOrEmpty(priorityOnBrand))
				{
					// With a priority brand, its non-promo vehicles fill the gap first and other
					// brands only after; IsPromo empty or anything other than "s" counts as
					// non-promo.
					var itmsNonPromo = q.Where(v => ((String.IsNullOrEmpty(v.IsPromo) || v.IsPromo.ToLower() != "s") && v.Brand.ToLower() == priorityOnBrand));
					items.AddRange(itmsNonPromo.Take(take - items.Count).ToList());
					if (items.Count < take)
					{
						itmsNonPromo = q.Where(v => (String.IsNullOrEmpty(v.IsPromo) || v.IsPromo.ToLower() != "s") && v.Brand.ToLower() != priorityOnBrand);
						items.AddRange(itmsNonPromo.Take(take - items.Count).ToList());
					}
				}
				else
				{
					var itmsNonPromo = q.Where(v => (String.IsNullOrEmpty(v.IsPromo) || v.IsPromo.ToLower() != "s"));
					items.AddRange(itmsNonPromo.Take(take - items.Count).ToList());
				}
				
			}
			// Duplicates are removed by VehicleEqualityComparer after the fill, so the result can
			// still be shorter than take.
			return items.Distinct(new VehicleEqualityComparer()).Take(take).ToList();
		}
		/*************************************************************************************************
		 *													 PROMOS
		 *************************************************************************************************/

		public string FiltersParametersToString(FiltersDTO filters, bool onlyForH1Tags = false)
		{
			// For H1 tags only the condition word, brand, model and body style are used; in both
			// modes new takes precedence over used, and used over Km0.
			List<string> strs = new List<string>();
            if (onlyForH1Tags) {
                if (filters.newvehicles) {
                    strs.Add("Nuove in Pronta Consegna");
                }
                else if (filters.usedvehicles) {
                    strs.Add("Usate");
                }
                else if (filters.km0) {
                    strs.Add("Km0");
                }
                if (!String.IsNullOrEmpty(filters.brand)) {
                    strs.Add(filters.brand.ToTitleCase());
                }
                if (!String.IsNullOrEmpty(filters.model)) {
                    strs.Add(filters.model.ToTitleCase());
                }
                if (!String.IsNullOrEmpty(filters.bodystyle)) {
                    strs.Add(filters.bodystyle.ToTitleCase());
                }
            }
            else {
                if (filters.newvehicles) {
                    strs.Add("Nuove in Pronta Consegna");
                }
                else if (filters.usedvehicles) {
                    strs.Add("Usate");
                }
                else if (filters.km0) {
                    strs.Add("Km0");
                }
                // The Ford Approved label includes "Usate" only when the used flag has not already
                // added it, so used plus Ford Approved yields "Usate Ford Approved" with the word
                // once.
                if (filters.fordapproved) {
                    if (filters.usedvehicles) {
                        strs.Add("Ford Approved");
                    }
                    else {
                        strs.Add("Usate Ford Approved");
                    }
                }
                if (!String.IsNullOrEmpty(filters.brand)) {
                    strs.Add(filters.brand.ToTitleCase());
                }
                if (!String.IsNullOrEmpty(filters.model)) {
                    strs.Add(filters.model.ToTitleCase());
                }
                if (!String.IsNullOrEmpty(filters.bodystyle)) {
                    strs.Add(filters.bodystyle.ToTitleCase());
                }
                if (!String.IsNullOrEmpty(filters.fuel)) {
                    strs.Add(filters.fuel.ToTitleCase());
                }
                if (!String.IsNullOrEmpty(filters.transmission)) {
                    strs.Add(filters.transmission.ToTitleCase());
                }
                // The year, km and price filters are tested against null, so a value of zero still
                // produces a label.
                if (filters.minyear != null) {
                    strs.Add("Dal " + filters.minyear);
                }
                if (filters.maxkm != null) {
                    strs.Add("Fino a " + filters.maxkm.ToCustomNumeric() + " km");
                }
                if (filters.maxprice != null) {
                    strs.Add("Fino a Euro " + filters.maxprice.ToCustomNumeric());
                }
                if (filters.minprice != null) {
                    strs.Add("Da Euro " + filters.minprice.ToCustomNumeric());
                }
                if (filters.youngdriversfits) {
                    strs.Add("Per Neopatentati");
                }
                if (filters.dwa) {
                    strs.Add("Das WeltAuto");
                }
                if (filters.psp) {
                    strs.Add("Prima Scelta :plus");
                }
                if (!String.IsNullOrEmpty(filters.colourbase)) {
                    strs.Add(filters.colourbase.ToTitleCase());
                }
            }
            // With no filters set the list is empty and the result is an empty string.
            return String.Join(" ", strs);
        }
		public Dictionary<FilterKeys, string> FiltersParametersToDictionary(FiltersDTO filters)
		{
			Dictionary<FilterKeys, string> strs = new Dictionary<FilterKeys, string>();
			// The vehicle type is compared exactly and case-sensitively, and any other value maps
			// to an empty label.
			if (filters.vehicletype == "auto")
			{
				strs.Add(FilterKeys.VEICHLE_TYPE, "Auto");
			}
			else if (filters.vehicletype == "veicoli-commerciali")
			{
				strs.Add(FilterKeys.VEICHLE_TYPE, "Veicoli commerciali");
			}
			else
			{
				strs.Add(FilterKeys.VEICHLE_TYPE, "");
			}
			if (filters.newvehicles)
			{
				// The vic flag switches to the masculine wording for new and used vehicles.
				strs.Add(FilterKeys.USED_NOT_USED, !filters.vic ? "Nuove in Pronta Consegna" : "Nuovi in Pronta Consegna");
			}
			else if (filters.usedvehicles)
			{
				strs.Add(FilterKeys.USED_NOT_USED, !filters.vic ? "Usate" : "Usati");
			}
			else if (filters.km0)
			{
				strs.Add(FilterKeys.USED_NOT_USED, "Km0");
			}
			else
			{
				strs.Add(FilterKeys.USED_NOT_USED, "");
			}
			if (filters.fordapproved)
			{
				if (filters.usedvehicles)
				{
					// Unlike the string version, this label is written without a space.
					strs.Add(FilterKeys.CATEGORIES, "FordApproved");
				}
				else
				{
					strs.Add(FilterKeys.CATEGORIES, "Usate FordApproved");
				}
			}
			else
			{
				strs.Add(FilterKeys.CATEGORIES, "");
			}
			if (!String.IsNullOrEmpty(filters.brand))
			{
				strs.Add(FilterKeys.BRAND, filters.brand.ToTitleCase());
			}
			else
			{
				strs.Add(FilterKeys.BRAND, "");
			}
			if (!String.IsNullOrEmpty(filters.model))
			{
				strs.Add(FilterKeys.MODEL, filters.model.ToTitleCase());
			}
			else
			{
				strs.Add(FilterKeys.MODEL, "");
			}
			if (!String.IsNullOrEmpty(filters.bodystyle))
			{
				strs.Add(FilterKeys.BODY_CATEGORY, filters.bodystyle.ToTitleCase());
			}
			else
			{
				strs.Add(FilterKeys.BODY_CATEGORY, "");
			}
			if (!String.IsNullOrEmpty(filters.fuel))
			{
				// The replacement runs after title-casing and is case-sensitive, so only the exact
				// form "Gasolio" in that result becomes "Diesel".
				strs.Add(FilterKeys.OIL_TYPE, filters.fuel.ToTitleCase().Replace("Gasolio", "Diesel"));
			}
			else
			{
				strs.Add(FilterKeys.OIL_TYPE, "");
			}
			if (!String.IsNullOrEmpty(filters.transmission))
			{
				strs.Add(FilterKeys.TRANSMISSION, filters.transmission.ToTitleCase());
			}
			else
			{
				strs.Add(FilterKeys.TRANSMISSION, "");
			}
			if (filters.minyear != null)
			{
				strs.Add(FilterKeys.MIN_YEAR, "Dal " + filters.minyear);
			}
			else
			{
				strs.Add(FilterKeys.MIN_YEAR, "");
			}
			if (filters.maxkm != null)
			{
				strs.Add(FilterKeys.MAX_KM, "Fino a " + filters.maxkm.ToCustomNumeric() + " km");
			}
			else
			{
				strs.Add(FilterKeys.MAX_KM, "");
			}
			if (filters.maxprice != null)
			{
				strs.Add(FilterKeys.MAX_PRICE, "Fino a Euro " + filters.maxprice.ToCustomNumeric());
			}
			else
			{
				strs.Add(FilterKeys.MAX_PRICE, "");
			}
			if (filters.minprice != null)
			{
				strs.Add(FilterKeys.MIN_PRICE, "Da Euro " + filters.minprice.ToCustomNumeric());
			}
			else
			{
				strs.Add(FilterKeys.MIN_PRICE, "");
			}
			if (filters.youngdriversfits)
			{
				strs.Add(FilterKeys.YOUNGDRIVERS, "Per Neopatentati");
			}
			else
			{
				strs.Add(FilterKeys.YOUNGDRIVERS, "");
			}
			if (filters.dwa)
			{
				strs.Add(FilterKeys.DAS_WELTAUTO, "Das WeltAuto");
			}
			else
			{
				strs.Add(FilterKeys.DAS_WELTAUTO, "");
			}
			if (filters.psp)
			{
				strs.Add(FilterKeys.PRIMA_SCELTA, "Prima Scelta :plus");
			}
			else
			{
				strs.Add(FilterKeys.PRIMA_SCELTA, "");
			}

			if (!String.IsNullOrEmpty(filters.colourbase))
			{
				strs.Add(FilterKeys.COLOUR_FAMILY, filters.colourbase.ToTitleCase());
			}
			else
			{
				strs.Add(FilterKeys.COLOUR_FAMILY, "");
			}
			return strs;
		}
		public string QueryStringParametersToString(NameValueCollection query, string onlyForKey = "")
		{
			string retString = "";
			// A null collection, or one with no non-null keys, yields an empty string.
			if (query != null && query.HasKeys() && query.Count > 0)
			{
				if (!String.IsNullOrWhiteSpace(onlyForKey))
				{
					// With onlyForKey given, only that key's value is returned, or an empty string
					// if the key is missing.
					retString = query[onlyForKey] ?? "";
				}
				else
				{
					List<string> strs = new List<string>();
					foreach (string k in query.AllKeys)
					{
						// NameValueCollection returns the values of a repeated key as one
						// comma-separated string, so each key adds one entry.
						strs.Add(query[k]);
					}
					retString = String.Join(" ", strs);
				}
			}
			return retString;
		}
		/// <summary>
		/// Uses the spherical law of cosines: unit 'K' gives kilometres, 'N' nautical miles and any
		/// other character statute miles.
		/// </summary>
		public double GeometryDistance(double lat1, double lon1, double lat2, double lon2, char unit)
		{
			double theta = lon1 - lon2;
			double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
			// Rounding can push the cosine slightly past 1 or -1 for near or opposite points, and
			// Math.Acos returns NaN outside that range, so the value is clamped first.
			dist = Math.Acos(Math.Max(-1.0, Math.Min(1.0, dist)));
			dist = rad2deg(dist);
			// The central angle in degrees times 60 gives nautical miles (one per arcminute), and
			// times 1.1515 gives statute miles; one degree is about 69.09 miles, or 111.19 km
			// after the 'K' factor.
			dist = dist * 60 * 1.1515;
			if (unit == 'K')
			{
				dist *= 1.609344;
			}
			else if (unit == 'N')
			{
				dist *= 0.8684;
			}
			return dist;
		}
		private double deg2rad(double deg)
		{
			return (deg * Math.PI / 180.0);
		}
		private double rad2deg(double rad)
		{
			return (rad / Math.PI * 180.0);
		}

		private List<string> GetAllMemoryCacheKeys()
		{
			var cacheKeys = new List<string>();
			try
			{
				// Only a CacheHttpServices exposes its keys; any other cache type, or an exception
				// while reading them, leaves the list empty.
				var memoryCache = _Cache as CacheHttpServices;
				if (memoryCache != null)
				{
					cacheKeys = memoryCache.GetAllKeys();
				}
			}
			catch { }
			return cacheKeys;
		}

		public bool ClearVehiclesCache(bool clearOnlyStock = false)
		{
			try
			{
				var cachedres = GetAllMemoryCacheKeys();
				if (clearOnlyStock)
				{
					// With clearOnlyStock, only keys starting with CACHE_KEY are kept for removal.
					cachedres = cachedres.Where(x => x.StartsWith(CACHE_KEY)).ToList();
				}
				// Keys containing "Microsoft" are never removed, even on a full clear.
				foreach (var key in cachedres.Where(k => !k.Contains("Microsoft")))
				{
					_Cache.Remove(key);
				}
				return true;
			}
			catch
			{
				// False is returned only when filtering or removal throws; an empty key list still
				// counts as success.
				return false;
			}
		}
	}
}
