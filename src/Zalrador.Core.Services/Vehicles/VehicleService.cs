/*
 * Builds a cleaned, cached list of vehicle stock for one tenant and derives URL path-segment
 * lookups from it. The raw provider list is cached under a tenant key for one hour. GetAllVehicles
 * copies that list, filters it by usage code, status, completeness and vehicle type, and can merge
 * in the parent retailer's new vehicles. It then fills missing fields with defaults, computes
 * body-style labels and image size strings, and caches the result under a key that encodes its
 * four flags. GetPathSegmentsMap reads that result and maps lowercased brand and model names, plus
 * their encoded forms, to MapPathInfo entries.
 */
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Services;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.WellaVioService;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalrador.Core.Services.Vehicles
{
    public partial class VehicleService : IVehicleService
    {

        #region . Variables .
        IVehiclesProvider _dataProvider;

        IVehiclesImagesProvider _imageProvider;

        /// <summary>
        /// Instance state overwritten by every GetAllVehicles call; it holds either the cached list
        /// or the one just built.
        /// </summary>
        List<Vehicle> _stock;

        int _dealerID;

        readonly string CONTEXT = "VEHICLESTOCK";

        /// <summary>
        /// Set in the constructor to CONTEXT, "_" and the tenant ID, so tenant "42" gives
        /// "VEHICLESTOCK_42". The raw list is stored under this key, and filtered lists under it
        /// plus a flag suffix.
        /// </summary>
        string CACHE_KEY = "";

        ICacheHandler _Cache;
        /// <summary>
        /// One-hour absolute expiry, shared by the raw and the filtered cache entries.
        /// </summary>
        Microsoft.Extensions.Caching.Memory.MemoryCacheEntryOptions _cacheOptions;
        IHostingEnvironmentService _hostingEnvironmentService;

        IFinancialService _financialService;

        IVehiclesStockDataService _vehiclesStockService;

        IWellaVioService _wellaVioService;

        readonly bool APPLY_SCARCITY_FALLBACK_RULE;

        Tenant _tenant;
        #endregion


        #region . Constructor .

        /// <summary>
        /// Delegates to the full constructor with a new FiltersDTO.
        /// </summary>
        public VehicleService(ICacheHandler cache, IVehiclesProvider dataProvider, IVehiclesImagesProvider imageProvider,
            Tenant tenant, IFinancialService financialService, IVehiclesStockDataService vehiclesStockService, 
            IWellaVioService wellaVioService, IHostingEnvironmentService hostingEnvironmentService)
            : this(cache, dataProvider, imageProvider, tenant, financialService, vehiclesStockService, wellaVioService, hostingEnvironmentService, new FiltersDTO())
        {
            _tenant = tenant;
        }

        FiltersDTO _filtersBaseDTO;

        public VehicleService(ICacheHandler cache, IVehiclesProvider dataProvider, IVehiclesImagesProvider imageProvider, 
            Tenant tenant, IFinancialService financialService, IVehiclesStockDataService vehiclesStockService, 
            IWellaVioService wellaVioService, IHostingEnvironmentService hostingEnvironmentService, FiltersDTO filtersBaseDTO)
        {
            // A null filter argument is replaced with an empty FiltersDTO, so _filtersBaseDTO is
            // never null after construction.
            _filtersBaseDTO = filtersBaseDTO == null ? new FiltersDTO() : filtersBaseDTO;

            _hostingEnvironmentService = hostingEnvironmentService;

            // Dereferences tenant, so a null tenant throws here.
            CACHE_KEY = CONTEXT + "_" + tenant.ID;

            _Cache = cache;

            _dataProvider = dataProvider;
            _imageProvider = imageProvider;

            // Throws FormatException unless the tenant ID is an integer string.
            _dealerID = int.Parse(tenant.ID);

            _financialService = financialService;

            _vehiclesStockService = vehiclesStockService;

            _wellaVioService = wellaVioService;

            _cacheOptions = new Microsoft.Extensions.Caching.Memory.MemoryCacheEntryOptions()
            {
                AbsoluteExpirationRelativeToNow = new TimeSpan(1, 0, 0)
            };

            _tenant = tenant;
        }

        /// <summary>
        /// Cache-aside read: the key comes from the constructor's tenant, while dealerID is used
        /// only on a miss to query the provider.
        /// </summary>
        private List<Vehicle> GetAllVehiclesRaw(int dealerID)
        {
            List<Vehicle> result = _Cache.Get<List<Vehicle>>(CACHE_KEY);

            if (result == null)
            {

                // The total count output and the empty query are not used beyond this call.
                result = _dataProvider.GetVehicles(dealerID,out int totalItems,new CPWQuery()).ToList();

                _Cache.Set<List<Vehicle>>(CACHE_KEY, result, _cacheOptions);
            }

            return result;
        }

        /// <summary>
        /// Caching this under CACHE_KEY would store the parent's stock under this tenant's key, so
        /// it is queried on every GetAllVehicles cache miss that includes parent stock.
        /// </summary>
        private List<Vehicle> GetAllParentVehiclesRaw(int dealerID)
        {
            // No cache needed
            return _dataProvider.GetVehicles(dealerID,out int totalItems,new CPWQuery()).ToList();
        }


        public List<Vehicle> GetAllVehicles(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false)
        {
            // With the default arguments the suffix is "_invTrue_iaaFalse_fdpFalse_omFalse", so
            // each of the 16 flag combinations gets its own cache entry.
            string query = "_inv" + includeNewVehicles.ToString() + "_iaa" + includeAllAccessories.ToString() +
                "_fdp" + filterStockWithDealerPolicies.ToString() + "_om" + onlyMotorCycles.ToString();

            var cacheKey = CACHE_KEY + query;


            _stock = _Cache.Get<List<Vehicle>>(cacheKey);

            if (_stock == null)
            {

                // ToList makes a new list, so the later Where and AddRange calls never change the
                // cached raw list object.
                _stock = GetAllVehiclesRaw(_dealerID).ToList();


                // A null MacroUsageCode passes this check, because null differs from "nuova"; such
                // vehicles are dropped later by the "nosito" filter.
                if (!includeNewVehicles || (_tenant.Retailer != null && _tenant.Retailer.ShowNewVehiclesStock == false))
                {
                    _stock = _stock.Where(v => v.MacroUsageCode?.ToLower() != "nuova").ToList();
                }


                // Includo eventuali veicoli 'nuovi' secondo le politiche.
                if (_tenant.Retailer != null &&
                    _tenant.Retailer.HasParent &&
                    !String.IsNullOrEmpty(_tenant.Retailer.ParentID) &&
                    _tenant.Retailer.ShowParentNewVehiclesStock)
                {
                    //  Parent vehicles
                    var pv = GetAllParentVehiclesRaw(int.Parse(_tenant.Retailer.ParentID))
                                .Where(v => v.MacroUsageCode?.ToLower() == "nuova").ToList();
                    // This runs whatever includeNewVehicles is, so the parent's new vehicles can
                    // appear even when this dealer's own new vehicles were removed. ParentID must
                    // parse as an integer.
                    if (pv.Count > 0)
                    {
                        _stock.AddRange(pv);
                    }
                }



                // Vehicles with null brand, model or version are removed here, so the later "n.d."
                // defaults only replace empty or whitespace strings.
                _stock = _stock.Where(v => v.Brand != null && v.Model != null && v.Version != null).ToList();

                // Status code 1 excludes a vehicle, while a missing status keeps it.
                _stock = _stock.Where(v => !v.StatusCode.HasValue || (v.StatusCode.HasValue && v.StatusCode.Value != 1)).ToList();
                // Dropping null usage codes here lets the loop below call ToLower on
                // MacroUsageCode without a null check.
                _stock = _stock.Where(v => v.MacroUsageCode != null && v.MacroUsageCode.ToLower() != "nosito").ToList();


                if (onlyMotorCycles)
                {
                    // "m" and "b" in any case count as motorcycles; a null VehicleType falls into
                    // the non-motorcycle list.
                    _stock = _stock.Where(v => v.VehicleType?.ToLower() == "m" || v.VehicleType?.ToLower() == "b").ToList();
                }
                else
                {
                    _stock = _stock.Where(v => v.VehicleType?.ToLower() != "m" && v.VehicleType?.ToLower() != "b").ToList();
                }



                // Taken before the defaults below, so missing years do not count; Max on nullable
                // ints gives null for an empty list or all-null years.
                var maxRegistrationYear = _stock.Max(v => v.RegistrationYear);
                  

                foreach (var vehicle in _stock)
                {

                  

                    if (String.IsNullOrWhiteSpace(vehicle.Brand)) vehicle.Brand = "n.d.";
                    if (vehicle.Brand.ToLower() == "mcc") vehicle.Brand = "SMART";

                    if (!vehicle.BrandCode.HasValue) vehicle.BrandCode = 0;

                    if (String.IsNullOrWhiteSpace(vehicle.Model)) vehicle.Model = "n.d.";
                    if (!vehicle.ModelCode.HasValue) vehicle.ModelCode = 0;

                    if (String.IsNullOrWhiteSpace(vehicle.BodyStyleCode)) vehicle.BodyStyleCode = "0";

                    // Runs after BodyStyleCode defaults to "0", which ends as "Altro" unless the
                    // type is "M".
                    vehicle.BodyStyle = _SetCorrectBodyStyle(vehicle);


                    if (String.IsNullOrWhiteSpace(vehicle.Fuel)) vehicle.Fuel = "n.d.";
                    if (String.IsNullOrWhiteSpace(vehicle.FuelCode)) vehicle.FuelCode = "0";

                    if (String.IsNullOrWhiteSpace(vehicle.Transmission)) vehicle.Transmission = "n.d.";
                    if (String.IsNullOrWhiteSpace(vehicle.TransmissionCode)) vehicle.TransmissionCode = "0";

                    if (String.IsNullOrWhiteSpace(vehicle.EmissionClass)) vehicle.EmissionClass = "n.d.";

                    if (!vehicle.RegistrationYear.HasValue) vehicle.RegistrationYear = 0;



                    // A new vehicle with no year gets the newest year in stock: with years 2019,
                    // 2023 and missing, the missing one is first set to 0 and then becomes 2023.
                    if (vehicle.RegistrationYear == 0 && vehicle.MacroUsageCode.ToLower() == "nuova" && maxRegistrationYear.HasValue)
                        vehicle.RegistrationYear = maxRegistrationYear.Value;

                    if (!String.IsNullOrEmpty(vehicle.TractionCode))
                    {
                        // Only the codes P+A, A+P and I, trimmed and uppercased, set "4x4"; other
                        // codes leave Traction as it was.
                        if (vehicle.TractionCode.Trim().ToUpper() == "P+A" ||
                            vehicle.TractionCode.Trim().ToUpper() == "A+P" ||
                            vehicle.TractionCode.Trim().ToUpper() == "I")
                        {
                            vehicle.Traction = "4x4";
                        }
                    }

                    // Null or negative counts become 0, so the array below is never given a
                    // negative size.
                    if (!vehicle.ImagesCount.HasValue || vehicle.ImagesCount <= 0) vehicle.ImagesCount = 0;
                    if (vehicle.ImagesCount > 0)
                    {
                        vehicle.ImagesDataSize = new string[vehicle.ImagesCount.Value];
                        for (int i = 0; i < vehicle.ImagesCount; i++)
                        {
                            // A failure for one image stores an empty string instead of stopping
                            // the whole stock build.
                            try { vehicle.ImagesDataSize[i] = vehicle.VehicleImageSizeAsString(i, Images.ImageSizeVersions.Gallery); } catch { vehicle.ImagesDataSize[i] = ""; }
                        }
                    }
                    else
                    {
                        vehicle.ImagesDataSize = null;
                    }

                }

                // A vehicle with brand code 0 borrows the code of another vehicle with the same
                // brand, ignoring case. If one Fiat has code 28 and another has 0, the second gets
                // 28. Brand is non-null here thanks to the earlier filter.
                foreach (Vehicle v in _stock.Where(v => v.BrandCode == 0))
                {
                    var firstNonZero = _stock.Where(vInternal => vInternal.Brand.ToUpper() == v.Brand.ToUpper() && vInternal.BrandCode != 0).FirstOrDefault();

                    if(firstNonZero != null)
                    {
                        v.BrandCode = firstNonZero.BrandCode;
                    }
                }

                // Accessory expansion and dealer-policy filtering run last, on already normalized
                // vehicles, and their output is what gets cached.
                if (includeAllAccessories)
                {
                    _stock = IncludeAllAccessories(_stock);
                }

                if (filterStockWithDealerPolicies)
                {
                    _stock = FilterAllVehiclesByStockData(_stock);
                }

                _Cache.Set<List<Vehicle>>(cacheKey, _stock, _cacheOptions);
            }

            // On a cache hit, callers get the cached list instance itself.
            return _stock;
        }



        /// <summary>
        /// Calls GetAllVehicles with the same flags, so the map reflects exactly that cached stock
        /// variant.
        /// </summary>
        public Dictionary<string, MapPathInfo> GetPathSegmentsMap(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false)
        {
            var result = new Dictionary<string, MapPathInfo>();


            var stock = GetAllVehicles(includeNewVehicles, includeAllAccessories, filterStockWithDealerPolicies, onlyMotorCycles);

            // Brand entries have no parent. MapPathInfoComparer decides which repeats Distinct
            // removes.
            var stockList = stock.Select((v, m) => new MapPathInfo()
            {
                OriginalValue = v.Brand,
                Parent = null,
                EncodedValue = v.Brand.MakePathSegmentsCompatible()
            }).Distinct(new MapPathInfoComparer());

            // Each entry is reachable by its lowercased original text and by its lowercased
            // encoded text. The first entry to claim a key keeps it.
            foreach (var item in stockList)
            {
                if (!result.ContainsKey(item.OriginalValue.ToLower()))
                {
                    result.Add(item.OriginalValue.ToLower(), item);
                }

                if (!result.ContainsKey(item.EncodedValue.ToLower()))
                {
                    result.Add(item.EncodedValue.ToLower(), item);
                }
            }


            // Model entries carry their brand as Parent. Brands are added first, so a model name
            // equal to an existing brand or model key is skipped. The same model name under two
            // brands keeps only the first.
            var stockList2 = stock.Select((v, m) => new MapPathInfo()
            {
                OriginalValue = v.Model,
                Parent = v.Brand,
                EncodedValue = v.Model.MakePathSegmentsCompatible()
            }).Distinct(new MapPathInfoComparer());

            foreach (var item in stockList2)
            {
                if (!result.ContainsKey(item.OriginalValue.ToLower()))
                {
                    result.Add(item.OriginalValue.ToLower(), item);
                }

                if (!result.ContainsKey(item.EncodedValue.ToLower()))
                {
                    result.Add(item.EncodedValue.ToLower(), item);
                }
            }

            return result;
        }


        /// <summary>
        /// Maps vehicle type and body-style code to a display label, and the order of checks
        /// decides ties. Type "F" with "SW" gives "SUV", while other types with "SW" give "Wagon".
        /// </summary>
        string _SetCorrectBodyStyle(Vehicle v)
        {
            string type = (v.VehicleType ?? "").ToUpper().Trim();
            string bodyStyleCode = !String.IsNullOrWhiteSpace(v.BodyStyleCode) ? v.BodyStyleCode.ToUpper().Trim() : "";

            string res = "";

            // Parsed with the invariant culture and truncated, so "4099.9" gives 4099. A blank or
            // unparsable length gives 0.
            var length = !String.IsNullOrWhiteSpace(v.Length) && double.TryParse(v.Length, NumberStyles.Float, CultureInfo.InvariantCulture, out double lengthValue) ? (int)lengthValue : 0;

            if (type == "M")
            {
                res = "Moto";
            }
            else
            {
                if (type == "F")
                {
                    if (bodyStyleCode == "SW" || bodyStyleCode == "SUV" || bodyStyleCode == "FUO")
                    {

                        res = "SUV";
                        return res;
                    }
                }

                if (bodyStyleCode == "SW")
                {
                    res = "Wagon";
                }
                else
                {

                    // For type "R", code "A" means Pick-up, so it never reaches the Cabriolet
                    // branch below.
                    if (type == "R")
                    {
                        if (bodyStyleCode == "A" || bodyStyleCode == "PU")
                        {
                            res = "Pick-up";
                            return res;
                        }
                    }

                    if (bodyStyleCode == "SH" || bodyStyleCode == "M" || bodyStyleCode == "MPV" || bodyStyleCode == "PC" ||
                             bodyStyleCode == "PS" || bodyStyleCode == "S" || bodyStyleCode == "FUR")
                    {
                        res = "Furgone";
                    }
                    else if (bodyStyleCode == "P")
                    {
                        res = "Chassis";
                    }
                    else if (bodyStyleCode == "T")
                    {
                        res = "Autotelaio Veicoli commerciali";
                    }
                    else if (bodyStyleCode == "QUA")
                    {
                        res = "Quadriciclo";
                    }
                    else if (bodyStyleCode == "AT")
                    {
                        res = "Soft Top";
                    }
                    else if (type == "R" && bodyStyleCode == "MPW")
                    {
                        res = "Furgone";
                    }
                    else if (bodyStyleCode == "CC" || bodyStyleCode == "B2V" && length > 0 && length <= 4100)
                    {
                        res = "City Car";
                    }
                    else
                    if (bodyStyleCode == "B2V" && (length == 0 || length > 4100) || bodyStyleCode == "B3V" || bodyStyleCode == "B")
                    {
                        res = "Berlina";
                    }
                    else if (bodyStyleCode == "C2V" || bodyStyleCode == "C3V" || bodyStyleCode == "C")
                    {
                        res = "Coupé";
                    }
                    else if (bodyStyleCode == "A")
                    {
                        res = "Cabriolet";
                    }
                    else if (bodyStyleCode == "MPW")
                    {
                        res = "Monovolume";
                    }
                    else if (bodyStyleCode == "CRV")
                    {
                        res = "Crossover";
                    }
                    else
                    {
                        res = "Altro";
                    }

                }

            }

            return res;
        }



        /// <summary>
        /// Lowercase body-style labels listed in a fixed order.
        /// </summary>
        List<string> orderBodyStyle = new List<string>()
        {
            "city car", "berlina", "wagon", "cabriolet", "coupé", "monovolume", "crossover", "suv", "fuoristrada", "pick-up", "furgone", "altro"
        };

        /// <summary>
        /// Collects up to rangeLen distinct values in [0, maxInRange) using at most 500 draws. If
        /// maxInRange is smaller than rangeLen, or the draws run out, the list is shorter. A
        /// rangeLen of 0 returns an empty list, and a negative maxInRange makes Next throw.
        /// </summary>
        List<int> GetRandomRangeIndexes(int rangeLen, int maxInRange)
        {
            // The seed is the tick count truncated to int, so two calls in the same tick draw the
            // same sequence.
            Random rnd = new Random((int)DateTime.Now.Ticks);

            HashSet<int> hs = new HashSet<int>();

            for (int i = 0; i < 500; i++)
            {
                int r = rnd.Next(0, maxInRange);

                if (!hs.Contains(r) && hs.Count() < rangeLen)
                {
                    hs.Add(r);
                }

                if (hs.Count() >= rangeLen)
                    break;

            }

            return hs.ToList();
        }

        #endregion
    }

}
