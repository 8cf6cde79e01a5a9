/*
 * Loads one tenant's motorcycle stock from IMotorCyclesProvider, cleans up every record (usage
 * label, "n.d." placeholders, missing codes and dates, image counts) and keeps the list in the
 * cache under a per-tenant key. Every public query starts from GetAllVehicles, so the first call
 * after the cache entry expires pays for the provider load plus one image-count lookup per
 * vehicle. GetStockFilteredDTO turns a FiltersDTO into one combined predicate plus an ordering.
 * GetStockSummary calls it once per facet, with that facet's own filter cleared, to build the
 * counts a filter panel shows. The other methods pick single, random, favourite, sample or similar
 * vehicles, or render filters and query strings as text.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Zalrador.Core.Services.MultiTenancy;

namespace Zalrador.Core.Services.Vehicles
{
    /// <summary>
    /// Each instance is bound to the single tenant passed to its constructor: the dealer ID, the
    /// group ID and the cache key all come from that tenant and never change afterwards.
    /// </summary>
    public class MotorCycleService : IMotorCycleService
    {
        private IMotorCyclesProvider _dataProvider;
        private IMotorCyclesImagesProvider _imageProvider;
        /// <summary>
        /// Overwritten by every GetAllVehicles call and then returned from it, so it holds
        /// whichever list was fetched last; no other method reads it directly.
        /// </summary>
        private List<MotorCycle> _stock;
        /// <summary>
        /// Parsed from tenant.ID with Int32.Parse, so a tenant ID that is not a plain integer makes
        /// the constructor throw FormatException.
        /// </summary>
        private int _dealerID;
        /// <summary>
        /// Stays null when the tenant has no group value; it is passed to GetVehicles together with
        /// the dealer ID.
        /// </summary>
        private int? _GroupedID;
        private ICacheHandler _Cache;
        /// <summary>
        /// Chosen once in the constructor by environment name and reused for every cache write in
        /// GetAllVehicles.
        /// </summary>
        private MemoryCacheEntryOptions _cacheOptions;

        private readonly string CONTEXT = "MCVEHICLESTOCK";
        private string CACHE_KEY = "";

        /// <summary>
        /// Display order for BodyStylesSummary, which sorts by each name's position in this list. A
        /// body style missing from the list, such as the "n.d." placeholder, gets IndexOf -1 and
        /// therefore sorts before every listed one.
        /// </summary>
        private List<string> orderBodyStyle = new List<string>() {
            "scooter",
            "naked",
            "super sportive",
            "chopper",
            "custom cruiser",
            "sport touring",
            "quad",
            "tourer",
            "anduro stradale",
            "enduro",
            "sidecar",
            "minimoto",
            "ciclomotori",
            "motocross",
            "epoca",
            "rally",
            "racing",
            "streetfighter",
            "supermotard",
            "trial",
            "trike",
            "altro"
        };

        /// <summary>
        /// Display order for CertificationSummary, keyed by the integer enum value; a certification
        /// not in the list gets index -1 and is shown first.
        /// </summary>
        private List<int> orderCertification = new List<int>() { (int)Certification.Approved, (int)Certification.ReGeneration, (int)Certification.Triumph };

        /// <summary>
        /// Any non-blank tenant.GropedID must also parse as an integer or the constructor throws; a
        /// null or whitespace value leaves _GroupedID null.
        /// </summary>
        public MotorCycleService(ICacheHandler cache, IMotorCyclesProvider dataProvider, IMotorCyclesImagesProvider imageProvider, Tenant tenant, IHostingEnvironmentService hostingEnvironmentService)
        {
            // For example, tenant ID "42" gives the key "MCVEHICLESTOCK_42", so each tenant's
            // stock sits in its own cache entry even when the cache is shared.
            CACHE_KEY = string.Concat(CONTEXT, "_", tenant.ID);
            _Cache = cache;
            _dataProvider = dataProvider;
            _imageProvider = imageProvider;
            _dealerID = Int32.Parse(tenant.ID);

            if (!string.IsNullOrWhiteSpace(tenant.GropedID))
                _GroupedID = Int32.Parse(tenant.GropedID);

            // The comparison is exact and case-sensitive: only the name "Production" gets the
            // longer lifetime, and every other environment name gets the short one.
            if (hostingEnvironmentService.EnvironmentName == "Production")
                _cacheOptions = new MemoryCacheEntryOptions() { AbsoluteExpirationRelativeToNow = new TimeSpan(1, 0, 0) }; // cache expires after 1 hours
            else
                _cacheOptions = new MemoryCacheEntryOptions() { AbsoluteExpirationRelativeToNow = new TimeSpan(0, 10, 0) }; // cache expires after 10 minutes
        }

        /* API */

        public List<MotorCycle> GetAllVehicles(bool includeNewVehicles = true)
        {
            // On a cache hit the stored list is returned as it is and none of the normalization
            // below runs again until the entry expires.
            _stock = _Cache.Get<List<MotorCycle>>(CACHE_KEY);
            if (_stock == null)
            {
                // On a miss the whole stock for the dealer and optional group is loaded in one
                // call and materialized, so the steps below work on an in-memory list.
                _stock = _dataProvider.GetVehicles(_dealerID, _GroupedID).ToList();

                // Only records with a null Brand, Model or Version are dropped here. Empty or
                // whitespace brands and models pass this check and are turned into "n.d." further
                // down.
                _stock = _stock.Where(v => v.Brand != null && v.Model != null && v.Version != null).ToList();

                // Latest registration year in the stock, with undated vehicles counted as 0. For
                // example, dates in 2019 and 2022 plus one null give 2022. If no vehicle has a
                // date the value is 0, and the check further down then skips the date fill-in.
                double? maxRegistrationYear = null;
                if (_stock != null && _stock.Count() > 0) //se ho lo stock
                    maxRegistrationYear = _stock.Max(v => v.RegistrationDate != null ? v.RegistrationDate.Value.Year : 0);

                foreach (MotorCycle item in _stock)
                {
                    //imposta se usata o nuova
                    if (item.UsageTypeCode != null)
                    {
                        // Only code 1 gives "km 0" and only code 26 gives "nuova"; every other
                        // code, including unknown ones and a null code, ends up as "usata".
                        // GetStockFilteredDTO, GetStockSummary and GetSampleVehicles all test this
                        // label, not the raw code.
                        switch (item.UsageTypeCode)
                        {
                            case 0: //in transito
                                item.MacroUsageCode = "usata";
                                break;
                            case 1: //km0
                                item.MacroUsageCode = "km 0";
                                break;
                            case 2: //take in transit
                                item.MacroUsageCode = "usata";
                                break;
                            case 3: //take in consignment
                                item.MacroUsageCode = "usata";
                                break;
                            case 4: //demo
                                item.MacroUsageCode = "usata";
                                break;
                            case 13: //used
                                item.MacroUsageCode = "usata";
                                break;
                            case 26: //nuova
                                item.MacroUsageCode = "nuova";
                                break;

                            default:
                                item.MacroUsageCode = "usata";
                                break;
                        }
                    }
                    else
                        item.MacroUsageCode = "usata";

                    // Placeholders keep Brand, Model, BodyStyle, Fuel, Transmission and
                    // EmissionClass non-blank. This lets later ToLower calls, groupings and
                    // filters run on them without null checks, and lets GetSampleVehicles exclude
                    // "n.d." brands.
                    if (string.IsNullOrWhiteSpace(item.Brand))
                        item.Brand = "n.d.";

                    // The brand is lowercased before the comparison, so "MCC", "Mcc" and "mcc" are
                    // all rewritten.
                    if (item.Brand.ToLower() == "mcc")
                        item.Brand = "SMART";

                    // A BrandCode of 0 is treated as "not set" by the second pass below, so null
                    // codes are turned into 0 first to take part in it.
                    if (item.BrandCode == null)
                        item.BrandCode = 0;

                    if (string.IsNullOrWhiteSpace(item.Model))
                        item.Model = "n.d.";

                    if (item.ModelCode == null)
                        item.ModelCode = 0;

                    if (string.IsNullOrWhiteSpace(item.BodyStyle))
                        item.BodyStyle = "n.d.";

                    if (string.IsNullOrWhiteSpace(item.Fuel))
                        item.Fuel = "n.d.";

                    if (string.IsNullOrWhiteSpace(item.Transmission))
                        item.Transmission = "n.d.";

                    if (string.IsNullOrWhiteSpace(item.EmissionClass))
                        item.EmissionClass = "n.d.";

                    // DateTime.MinValue stands for "no date" from here on. Because its year is 1,
                    // such vehicles never pass a minyear filter, and the year summary skips them
                    // explicitly.
                    if (item.RegistrationDate == null)
                        item.RegistrationDate = DateTime.MinValue;

                    //se non ha data immatricolazione e viene considerato nuovo rimetto come data immatricolazione new DateTime(maxRegistrationYear,1,1)
                    if ((item.RegistrationDate == DateTime.MinValue) && (item.MacroUsageCode.ToLower() == "nuova") && maxRegistrationYear != null && maxRegistrationYear > 0)
                        item.RegistrationDate = new DateTime(Convert.ToInt32(maxRegistrationYear), 1, 1);

                    // One image-provider call per vehicle on every cache miss; HasPhoto is derived
                    // from the count, and onlywithphoto and GetSampleVehicles rely on ImagesCount.
                    item.ImagesCount = _imageProvider.GetVehicleImagesCount(item.UID);
                    item.HasPhoto = item.ImagesCount > 0;
                }

                // Runs after the first loop so that null codes have already become 0. Each vehicle
                // still at 0 borrows the code of the first vehicle with the same brand, compared
                // case-insensitively, that has a non-zero code. For example, brand "abc" with code
                // 7 and brand "ABC" with code 0 leave both at 7. With no such sibling the code
                // stays 0.
                foreach (MotorCycle item in _stock.Where(v => v.BrandCode == 0))
                {
                    //attribuisce brandcode nel caso non sia mai stato popolato, si prende quello dello stesso brand che lo ha settato
                    MotorCycle res = _stock.FirstOrDefault(v => v.Brand.ToUpper() == item.Brand.ToUpper() && v.BrandCode != 0);
                    if (res != null)
                        item.BrandCode = res.BrandCode;
                }

                // The normalized list is cached with the environment-dependent expiry; until then
                // every method in this class works from this same list.
                _Cache.Set<List<MotorCycle>>(CACHE_KEY, _stock, _cacheOptions);
            }

            return _stock;
        }

        /// <summary>
        /// Returns a lookup where both the lowercase original name and the lowercase encoded form
        /// of every brand and model point to one shared MapPathInfo; model entries carry their
        /// brand as Parent.
        /// </summary>
        public Dictionary<string, MapPathInfo> GetPathSegmentsMap() //mappa delle path delle pagine solo di livello 2 e 3. Es. Triumph in questo caso è il parent e Tiger 900 é il child
        {
            Dictionary<string, MapPathInfo> result = new Dictionary<string, MapPathInfo>();
            List<MotorCycle> stock = GetAllVehicles(true);

            //Brands
            var brands = stock.Select((v, m) => new MapPathInfo() { OriginalValue = v.Brand, Parent = null, EncodedValue = v.Brand.MakeMotorCyclePathSegmentsCompatible() }).Distinct(new MapPathInfoComparer());
            foreach (var item in brands)
            {
                // Keys already present are skipped, so the first entry wins. Brands are added
                // before models, so when a model has the same lowercase name as a brand, the key
                // keeps pointing to the brand.
                if (!result.ContainsKey(item.OriginalValue.ToLower()))
                    result.Add(item.OriginalValue.ToLower(), item);

                if (!result.ContainsKey(item.EncodedValue.ToLower()))
                    result.Add(item.EncodedValue.ToLower(), item);
            }

            //Models
            var models = stock.Select((v, m) => new MapPathInfo() { OriginalValue = v.Model, Parent = v.Brand, EncodedValue = v.Model.MakeMotorCyclePathSegmentsCompatible() }).Distinct(new MapPathInfoComparer());
            // Same insertion rule as for brands; a model name that also occurs under another brand
            // keeps only the entry met first.
            foreach (var item in models)
            {
                if (!result.ContainsKey(item.OriginalValue.ToLower()))
                    result.Add(item.OriginalValue.ToLower(), item);

                if (!result.ContainsKey(item.EncodedValue.ToLower()))
                    result.Add(item.EncodedValue.ToLower(), item);
            }

            return result;
        }

        /// <summary>
        /// Draws random numbers in [0, maxInRange) and keeps distinct ones until rangeLen are
        /// collected, giving up after 500 draws. It can return fewer than asked. For example,
        /// rangeLen 8 and maxInRange 3 yield at most 3 indexes, and rangeLen 0 returns an empty
        /// list after the first draw.
        /// </summary>
        private List<int> GetRandomRangeIndexes(int rangeLen, int maxInRange)
        {
            // Seeded from the clock ticks, so two calls within the same tick produce the same
            // sequence.
            Random rnd = new Random((int)System.DateTime.Now.Ticks);
            HashSet<int> ids = new HashSet<int>();
            for (int i = 0; i < 500; i++)
            {
                int newRandom = rnd.Next(0, maxInRange);
                if (!ids.Contains(newRandom))
                    if (ids.Count() < rangeLen)
                        ids.Add(newRandom);

                if (ids.Count() >= rangeLen)
                    break;
            }

            return ids.ToList();
        }

        /// <summary>
        /// Starts from an always-true predicate and ANDs one condition per set filter, then applies
        /// an ordering. A null filter returns the whole stock, newest insertion first.
        /// </summary>
        public List<MotorCycle> GetStockFilteredDTO(FiltersDTO filter)
        {
            //normale stock può sempre contenere tutto
            //outlet può contenere solo i nuovi (se present == false)
            //magazzino usato può contenere solo i due nuovi (se present == false)

            List<MotorCycle> stock = GetAllVehicles(true);
            var predicate = PredicateBuilder.True<MotorCycle>();

            #region Filters
            if (filter != null)
            {
                // Text filters compare lowercased values for equality. Brand, BodyStyle, Model,
                // Fuel, Transmission and EmissionClass were given "n.d." placeholders in
                // GetAllVehicles, while LicenseCode and Location were not, hence the explicit null
                // checks on those two.
                if (!string.IsNullOrWhiteSpace(filter.brand))
                    predicate = predicate.And(v => v.Brand.ToLower() == filter.brand.ToLower());

                if (!string.IsNullOrWhiteSpace(filter.bodystyle))
                    predicate = predicate.And(v => v.BodyStyle.ToLower() == filter.bodystyle.ToLower());

                if (!string.IsNullOrWhiteSpace(filter.model))
                    predicate = predicate.And(v => v.Model.ToLower() == filter.model.ToLower());

                if (!string.IsNullOrWhiteSpace(filter.fuel))
                    predicate = predicate.And(v => v.Fuel.ToLower() == filter.fuel.ToLower());

                if (!string.IsNullOrWhiteSpace(filter.transmission))
                    predicate = predicate.And(v => v.Transmission.ToLower() == filter.transmission.ToLower());

                if (!string.IsNullOrWhiteSpace(filter.emissionclass))
                    predicate = predicate.And(v => v.EmissionClass.ToLower() == filter.emissionclass.ToLower());

                if (!string.IsNullOrWhiteSpace(filter.license))
                    predicate = predicate.And(v => v.LicenseCode != null && v.LicenseCode.ToLower() == filter.license.ToLower());

                if (!string.IsNullOrWhiteSpace(filter.location))
                    predicate = predicate.And(v => v.Location != null && v.Location.ToLower() == filter.location.ToLower());

                // Boolean flags act only when they equal true; leaving them unset adds no
                // condition.
                if (filter.commercial == true)
                    predicate = predicate.And(v => v.VehicleType == "R");

                // Each of these flags pins one exact WarrantyCode. A vehicle has only one code, so
                // setting two of them together, or one plus a different warrantycode, leaves no
                // matches.
                if (filter.psp == true)
                    predicate = predicate.And(v => v.WarrantyCode == 24);

                if (filter.dwa == true)
                    predicate = predicate.And(v => v.WarrantyCode == 25);

                if (filter.porscheapproved == true)
                    predicate = predicate.And(v => v.WarrantyCode == 27);

                if (filter.fordapproved == true)
                    predicate = predicate.And(v => v.WarrantyCode == 38);

                if (filter.fordprotect == true)
                    predicate = predicate.And(v => v.WarrantyCode == 39);

                if (filter.warrantycode != null)
                    predicate = predicate.And(v => v.WarrantyCode == filter.warrantycode);

                // Both price bounds are inclusive. A vehicle whose SalePrice is null fails any
                // lifted comparison, so it drops out as soon as either bound is set.
                if (filter.maxprice != null)
                    predicate = predicate.And(v => v.SalePrice <= (decimal)filter.maxprice);

                if (filter.minprice != null)
                    predicate = predicate.And(v => v.SalePrice >= (decimal)filter.minprice);

                // Undated vehicles hold DateTime.MinValue with year 1, so any minyear excludes
                // them.
                if (filter.minyear != null)
                    predicate = predicate.And(v => v.RegistrationDate.Value.Year >= filter.minyear);

                if (filter.maxkm != null)
                    predicate = predicate.And(v => v.Km <= filter.maxkm);

                if (filter.onlywithphoto == true)
                    predicate = predicate.And(v => v.ImagesCount > 0);

                // ContoVendita keeps only UsageTypeCode 4, which the usage switch in
                // GetAllVehicles labels "usata".
                if (filter.ContoVendita == true)
                    predicate = predicate.And(v => v.UsageTypeCode == 4);

                if (filter.promo == true)
                    predicate = predicate.And(v => v.IsPromo == true);

                if (filter.certificationcode != null)
                    predicate = predicate.And(v => ((int)v.enumCert) == filter.certificationcode.Value);

                // Vehicle types from GetVehicleTypes become an any-of condition on VehicleType; a
                // null or empty list adds nothing.
                List<string> vehicletypeschar = filter.GetVehicleTypes();

                if (vehicletypeschar != null && vehicletypeschar.Count > 0)
                    predicate = predicate.And(v => vehicletypeschar.Contains(v.VehicleType));

                // Checked usage flags are collected, then joined with commas. For example,
                // newvehicles plus km0 give "nuova,km 0".
                List<string> macrousagecodechar = new List<string>();

                if (filter.newvehicles == true)
                    macrousagecodechar.Add("nuova".ToLower());
                
                if (filter.usedvehicles == true)
                    macrousagecodechar.Add("usata".ToLower());
                
                if (filter.km0 == true)
                    macrousagecodechar.Add("km 0".ToLower());

                string macrousagecode = string.Join(",", macrousagecodechar.ToArray());
                // vic only matters when no usage flag is set, because it is handled in the else
                // branch below.
                string vehicletype = filter.vic == true ? "R" : "";

                // Starts from always-false so the single Or below yields exactly that condition.
                // When neither branch applies it is replaced by always-true, so that case filters
                // nothing out.
                var MacroUsageCodeOrVic = PredicateBuilder.False<MotorCycle>();
                bool isCondition = false;
                if (!string.IsNullOrWhiteSpace(macrousagecode))
                {
                    // A substring test on the joined string. It works because none of "nuova",
                    // "usata" and "km 0" contains another: with "nuova,km 0" a vehicle labelled
                    // "usata" is not found and is excluded.
                    MacroUsageCodeOrVic = MacroUsageCodeOrVic.Or(v => macrousagecode.Contains(v.MacroUsageCode.ToLower()));
                    isCondition = true;
                }
                else if (!string.IsNullOrWhiteSpace(vehicletype))
                {
                    MacroUsageCodeOrVic = MacroUsageCodeOrVic.Or(v => v.VehicleType == "R");
                    isCondition = true;
                }
                if (!isCondition)
                    MacroUsageCodeOrVic = PredicateBuilder.True<MotorCycle>();

                predicate = predicate.And(MacroUsageCodeOrVic);
            }
            #endregion

            // The predicate is an expression tree run over the in-memory list through AsQueryable,
            // so it is evaluated as ordinary LINQ to Objects.
            var vMachines = stock.AsQueryable().Where(predicate);

            // The sort key is chosen like this: with no filter it is "lastupdatedown". With a
            // filter whose orderby is null, usedvehicles picks the certification ordering and
            // otherwise "lastupdatedown". The key is lowercased, and any key not listed falls to
            // the default, ascending price.
            switch ((filter != null ? filter.orderby ?? (filter.usedvehicles ? "triumphapproved" : "lastupdatedown") : "lastupdatedown").ToLower())
            {
                case "triumphapproved": 
                {
                    // Certification is sorted descending with the custom comparer, and vehicles
                    // with the same certification come newest insertion first.
                    vMachines = vMachines
                        .OrderByDescending(v => v.enumCert, new TriumphApprovedComparer())
                        .ThenByDescending(v => v.InsertionDate);
 
                    break;
                }
                case "priceup":
                    vMachines = vMachines.OrderBy(v => v.SalePrice);
                    break;
                case "pricedown":
                    vMachines = vMachines.OrderByDescending(v => v.SalePrice);
                    break;
                case "kmup":
                    vMachines = vMachines.OrderBy(v => v.Km);
                    break;
                case "kmdown":
                    vMachines = vMachines.OrderByDescending(v => v.Km);
                    break;
                case "modelup":
                    vMachines = vMachines.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                    break;
                case "modeldown":
                    vMachines = vMachines.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                    break;
                case "lastupdateup":
                    vMachines = vMachines.OrderBy(v => v.InsertionDate);
                    break;
                // Both keys sort by InsertionDate descending.
                case "lastupdatedown":
                case "datedesc":
                    vMachines = vMachines.OrderByDescending(v => v.InsertionDate);
                    break;
                default:
                    vMachines = vMachines.OrderBy(v => v.SalePrice);
                    break;
            }
            return vMachines.ToList();
        }

        /// <summary>
        /// Builds the facet lists and counters for a stock page. Each facet re-runs
        /// GetStockFilteredDTO with the other active filters but its own filter cleared, so the
        /// list shows the counts for every alternative value, not just the selected one. The stock
        /// argument is used only for the filtered counters further down.
        /// </summary>
        public StockSummaryDTO GetStockSummary(List<MotorCycle> stock, FiltersDTO filters = null, bool slider = false, bool isLanbeVanStock = true, List<PresetParameters> financialParams = null)
        {
            //normale stock può sempre contenere tutto
            //outlet può contenere solo i nuovi (se present == false)
            //magazzino usato può contenere solo i due nuovi (se present == false)
            //list stock è lo stock presente in memoria in base al parametro inviato

            StockSummaryDTO stockSummary = new StockSummaryDTO();

            // Keys are lowercased before ToTitleCase for most facets, so "naked" becomes "Naked".
            // Emission, location and the other raw-key facets keep all-uppercase words unchanged,
            // because ToTitleCase leaves those as they are.
            TextInfo textInfo = new CultureInfo("it-IT", false).TextInfo;

            FiltersDTO FilterStock = null;
            
            #region Tutti i MotoCicli
            // The full, unfiltered stock; the Allstock counters below are taken from it.
            List<MotorCycle> vMachines = GetAllVehicles(true);
            #endregion

            #region Brand
            FilterStock = null;
            // When filters is null the null-conditional yields null, and GetStockFilteredDTO then
            // returns the whole stock for this facet; every other facet below follows the same
            // pattern.
            FilterStock = filters?.Copy().ClearProperty("brand");

            stockSummary.BrandsSummary = GetStockFilteredDTO(FilterStock).GroupBy(g => g.Brand.ToLower())
                                                                            .Select(s => new VehiclePropertySummaryDTO
                                                                            {
                                                                                Name = textInfo.ToTitleCase(s.Key),
                                                                                Code = "0",
                                                                                Count = s.Count()
                                                                            })
                                                                            .OrderBy(o => o.Name).ToList();
            #endregion

            #region Bodystyle
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("bodystyle");

            // Sorted by the position in orderBodyStyle, not by name, with unlisted styles such as
            // "n.d." first.
            stockSummary.BodyStylesSummary = GetStockFilteredDTO(FilterStock).GroupBy(g => g.BodyStyle.ToLower())
                                                                                .Select(s => new VehiclePropertySummaryDTO
                                                                                {
                                                                                    Name = textInfo.ToTitleCase(s.Key),
                                                                                    Code = "0",
                                                                                    Count = s.Count()
                                                                                })
                                                                                .OrderBy(o => orderBodyStyle.IndexOf(o.Name.ToLower())).ToList();
            #endregion

            #region Fuel
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("fuel");

            stockSummary.FuelsSummary = GetStockFilteredDTO(FilterStock).GroupBy(g => g.Fuel.ToLower())
                                                                        .Select(s => new VehiclePropertySummaryDTO
                                                                        {
                                                                            Name = textInfo.ToTitleCase(s.Key),
                                                                            Code = "0",
                                                                            Count = s.Count()
                                                                        })
                                                                        .OrderBy(o => o.Name).ToList();
            #endregion

            #region Model
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("model");

            stockSummary.ModelsSummary = GetStockFilteredDTO(FilterStock).GroupBy(g => g.Model.ToLower())
                                                                        .Select(s => new VehiclePropertySummaryDTO
                                                                        {
                                                                            Name = textInfo.ToTitleCase(s.Key),
                                                                            Code = "0",
                                                                            Count = s.Count()
                                                                        })
                                                                        .OrderBy(o => o.Name).ToList();
            #endregion

            #region Transmission
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("transmission");

            stockSummary.TransmissionsSummary = GetStockFilteredDTO(FilterStock).GroupBy(g => g.Transmission.ToLower())
                                                                                .Select(s => new VehiclePropertySummaryDTO
                                                                                {
                                                                                    Name = textInfo.ToTitleCase(s.Key),
                                                                                    Code = "0",
                                                                                    Count = s.Count()
                                                                                })
                                                                                .OrderBy(o => o.Name).ToList();
            #endregion

            #region Anno
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("minyear");

            // Undated vehicles are skipped so the year list never shows year 1. Years are ordered
            // as strings, which matches numeric order for four-digit years; the min-year lookup
            // further down depends on this ascending order.
            stockSummary.YearsSummary = GetStockFilteredDTO(FilterStock).Where(w => w.RegistrationDate != null && w.RegistrationDate != DateTime.MinValue).GroupBy(g => g.RegistrationDate.Value.Year)
                                                                        .Select(s => new VehiclePropertySummaryDTO
                                                                        {
                                                                            Name = s.Key.ToString(),
                                                                            Code = "0",
                                                                            Count = s.Count()
                                                                        })
                                                                        .OrderBy(o => o.Name).ToList();
            #endregion

            #region Emissioni
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("emissionclass");

            // Grouped on the raw value, so emission classes that differ only in case form separate
            // rows, and Code keeps the raw text for use as a filter value.
            stockSummary.EmissionClassSummary = GetStockFilteredDTO(FilterStock).GroupBy(g => g.EmissionClass)
                                                                            .Select(s => new VehiclePropertySummaryDTO
                                                                            {
                                                                                Name = textInfo.ToTitleCase(s.Key),
                                                                                Code = s.Key,
                                                                                Count = s.Count()
                                                                            })
                                                                            .OrderBy(o => o.Name).ToList();
            #endregion

            #region Patente
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("license");

            // Rows are keyed on the code and label pair, so one LicenseCode stored with two
            // different labels yields two rows; vehicles without a code are left out.
            stockSummary.LicenseSummary = GetStockFilteredDTO(FilterStock).Where(x => !string.IsNullOrWhiteSpace(x.LicenseCode)).GroupBy(g => new { g.LicenseCode, g.License })
                                                                .Select(s => new VehiclePropertySummaryDTO
                                                                {
                                                                    Name = textInfo.ToTitleCase(s.Key.License),
                                                                    Code = s.Key.LicenseCode,
                                                                    Count = s.Count()
                                                                })
                                                                            .OrderBy(o => o.Name).ToList();

            #endregion

            #region Location
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("location");

            stockSummary.LocationsSummary = GetStockFilteredDTO(FilterStock).Where(x => !string.IsNullOrWhiteSpace(x.Location)).GroupBy(g => g.Location)
                                                                            .Select(s => new VehiclePropertySummaryDTO
                                                                            {
                                                                                Name = textInfo.ToTitleCase(s.Key),
                                                                                Code = s.Key,
                                                                                Count = s.Count()
                                                                            })
                                                                            .OrderBy(o => o.Name).ToList();

            #endregion

            #region warrantycode
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("warrantycode");

            // Vehicles with no WarrantyCode or a blank label are left out; Code carries the number
            // used by the warrantycode filter.
            stockSummary.WarrantySummary = GetStockFilteredDTO(FilterStock).Where(w => w.WarrantyCode != null && !string.IsNullOrWhiteSpace(w.Warranty))
                                                            .GroupBy(g => new { g.WarrantyCode, g.Warranty })
                                                                .Select(s => new VehiclePropertySummaryDTO
                                                                {
                                                                    Name = textInfo.ToTitleCase(s.Key.Warranty),
                                                                    Code = s.Key.WarrantyCode.ToString(),
                                                                    Count = s.Count()
                                                                })
                                                                            .OrderBy(o => o.Name).ToList();
            #endregion

            #region certificationcode
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("certificationcode");

            // The name comes from the enum member name; Code is its integer value, which is parsed
            // back here to sort by orderCertification.
            stockSummary.CertificationSummary = GetStockFilteredDTO(FilterStock).GroupBy(g => g.enumCert)
                                                                .Select(s => new VehiclePropertySummaryDTO
                                                                {
                                                                    Name = textInfo.ToTitleCase(s.Key.ToString()),
                                                                    Code = ((int)s.Key).ToString(),
                                                                    Count = s.Count()
                                                                })
                                                                            .OrderBy(o => orderCertification.IndexOf(int.Parse(o.Code))).ToList();
            #endregion

            #region vehicletype
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("vehicletypes");

            // Name and Code both come from converting the stored type letter with
            // ToVehicleTypeEnum.
            stockSummary.VehicleTypeSummary = GetStockFilteredDTO(FilterStock).GroupBy(g => new { g.VehicleType }).Select(s => new VehiclePropertySummaryDTO
                                                                {
                                                                    Name = s.Key.VehicleType.ToVehicleTypeEnum().ToString(),
                                                                    Code = ((int)s.Key.VehicleType.ToVehicleTypeEnum()).ToString(),
                                                                    Count = s.Count()
                                                                }).OrderBy(o => o.Name).ToList();
            #endregion

            // Without vic, the Allstock counters cover the full stock. With vic, they cover only
            // VehicleType "R", and the new, used and km 0 counters also exclude WarrantyCode 38.
            // GetValueOrDefault counts a null code as 0.
            if (filters == null || !filters.vic)
            {
                stockSummary.AllstockCount = vMachines.Count();
                stockSummary.AllstockNewCount = vMachines.Count(c => c.MacroUsageCode.ToLower() == "nuova");
                stockSummary.AllstockUsedCount = vMachines.Count(c => c.MacroUsageCode.ToLower() == "usata");
                stockSummary.AllstockKm0Count = vMachines.Count(c => c.MacroUsageCode.ToLower() == "km 0");
                // Comes from the caller's list, while the Allstock counters come from the full
                // stock.
                stockSummary.FilteredstockCount = stock.Count();
                stockSummary.FordApprovedCount = vMachines.Count(c => c.WarrantyCode.GetValueOrDefault() == 38);
            }
            else
            {
                stockSummary.AllstockCount = vMachines.Count(c => c.VehicleType == "R");
                stockSummary.AllstockNewCount = vMachines.Count(c => c.MacroUsageCode.ToLower() == "nuova" && c.VehicleType == "R" && c.WarrantyCode.GetValueOrDefault() != 38);
                stockSummary.AllstockUsedCount = vMachines.Count(c => c.MacroUsageCode.ToLower() == "usata" && c.VehicleType == "R" && c.WarrantyCode.GetValueOrDefault() != 38);
                stockSummary.AllstockKm0Count = vMachines.Count(c => c.MacroUsageCode.ToLower() == "km 0" && c.VehicleType == "R" && c.WarrantyCode.GetValueOrDefault() != 38);
                stockSummary.FilteredstockCount = stock.Count(c => c.VehicleType == "R");
                stockSummary.FordApprovedCount = vMachines.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && c.VehicleType == "R");
            }

            //Count ford approved indipendentemente dal tipo di veicolo (ex. RHD, CU...)
            if (filters != null && filters.vehicletypes != null && filters.vehicletypes.Count > 0)
            {
                // When vehicle types are selected, these lines overwrite the counters set above
                // with values limited to those types. IsPromoCount and FilteredBusinessCarCount
                // are set only here, so they keep their default otherwise.
                List<string> vehicletypeschar = filters.GetVehicleTypes();
                if (vehicletypeschar != null && vehicletypeschar.Count > 0)
                {
                    stockSummary.AllFordApprovedCount = vMachines.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && vehicletypeschar.Contains(c.VehicleType));
                    stockSummary.FordApprovedCount = vMachines.Count(c => c.WarrantyCode.GetValueOrDefault() == 38 && vehicletypeschar.Contains(c.VehicleType));
                    stockSummary.AllstockCount = vMachines.Count(c => vehicletypeschar.Contains(c.VehicleType));
                    stockSummary.AllstockNewCount = vMachines.Count(c => c.MacroUsageCode.ToLower() == "nuova" && vehicletypeschar.Contains(c.VehicleType));
                    stockSummary.AllstockUsedCount = vMachines.Count(c => c.MacroUsageCode.ToLower() == "usata" && vehicletypeschar.Contains(c.VehicleType));
                    stockSummary.AllstockKm0Count = vMachines.Count(c => c.MacroUsageCode.ToLower() == "km 0" && vehicletypeschar.Contains(c.VehicleType));
                    stockSummary.FilteredstockCount = stock.Count(c => vehicletypeschar.Contains(c.VehicleType));
                    stockSummary.IsPromoCount = stock.Count(c => c.IsPromo == true && vehicletypeschar.Contains(c.VehicleType));
                    stockSummary.FilteredBusinessCarCount = stock.Count(c => c.UsageTypeCode == 2 && vehicletypeschar.Contains(c.VehicleType));
                }
            }
            // Always taken over the full stock, whatever filters are active; business cars are
            // UsageTypeCode 2.
            stockSummary.AllVicCount = vMachines.Count(c => c.VehicleType == "R");
            stockSummary.AllStockBusinessCarCount = vMachines.Count(c => c.UsageTypeCode == 2);
            #region Max Price
            List<MotorCycle> cVehiclesMaxPrice = null;
            int count = 0;

            // Price steps offered in the drop-downs; the maximum list skips the leading 0, while
            // the minimum list can include it.
            int[] maxPricesShowed = new int[] { 0, 10000, 20000, 30000, 40000, 50000, 60000, 70000, 100000, 150000, 200000, 300000, 500000 };
            int[] minPricesShowed = new int[] { 0, 10000, 20000, 30000, 40000, 50000, 60000, 70000, 100000, 150000, 200000, 300000, 500000 };

            decimal? returnMaxPricesShowed = null;
            decimal? returnMinPricesShowed = null;

            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("maxprice");
            // Stock with every filter except maxprice. The minimum-price list below is built from
            // this same set, so it is already narrowed by any minprice.
            cVehiclesMaxPrice = GetStockFilteredDTO(FilterStock);

            // Slider mode gives each list just two entries: the rounded stock minimum and maximum.
            if (slider)
            {
                stockSummary.MaxPriceSummary = new List<VehiclePropertySummaryDTO>();
                stockSummary.MinPriceSummary = new List<VehiclePropertySummaryDTO>();

                if (cVehiclesMaxPrice.Count() > 0)
                {
                    // Rounds the highest price up to the next step, e.g. 23,500 becomes 30000. A
                    // maximum above the last step stays as it is, e.g. 620,000. Max skips null
                    // prices.
                    decimal? maxPriceAllStock = cVehiclesMaxPrice.Max(v => v.SalePrice);
                    if (maxPriceAllStock <= maxPricesShowed.Last())
                        maxPriceAllStock = maxPricesShowed.First(i => i >= maxPriceAllStock);

                    // Rounds the lowest price down to the step at or below it, e.g. 12,300 becomes
                    // 10000.
                    decimal minPriceAllStock = cVehiclesMaxPrice.Min(v => v.SalePrice).Value;
                    minPriceAllStock = minPricesShowed.Last(i => i <= minPriceAllStock);

                    stockSummary.MaxPriceSummary.Add(new VehiclePropertySummaryDTO { Name = minPriceAllStock.ToCustomNumeric(), Code = minPriceAllStock.ToString(), Count = 0 });
                    stockSummary.MaxPriceSummary.Add(new VehiclePropertySummaryDTO { Name = maxPriceAllStock.ToCustomNumeric(), Code = maxPriceAllStock.ToString(), Count = 0 });

                    // Echoes the user's own maxprice when given; otherwise the rounded stock
                    // maximum.
                    returnMaxPricesShowed = filters != null && filters.maxprice != null ? (decimal)filters.maxprice.Value : maxPriceAllStock.Value;

                    stockSummary.MinPriceSummary.Add(new VehiclePropertySummaryDTO { Name = minPriceAllStock.ToCustomNumeric(), Code = minPriceAllStock.ToString(), Count = 0 });
                    stockSummary.MinPriceSummary.Add(new VehiclePropertySummaryDTO { Name = maxPriceAllStock.ToCustomNumeric(), Code = maxPriceAllStock.ToString(), Count = 0 });
                    returnMinPricesShowed = filters != null && filters.minprice != null ? (decimal)filters.minprice.Value : minPriceAllStock;
                }
                else
                {
                    // With no vehicles both lists hold two zero entries and both selections are 0.
                    stockSummary.MaxPriceSummary.Add(new VehiclePropertySummaryDTO { Name = "0", Code = "0", Count = 0 });
                    stockSummary.MaxPriceSummary.Add(new VehiclePropertySummaryDTO { Name = "0", Code = "0", Count = 0 });
                    returnMaxPricesShowed = 0;
                    stockSummary.MinPriceSummary.Add(new VehiclePropertySummaryDTO { Name = "0", Code = "0", Count = 0 });
                    stockSummary.MinPriceSummary.Add(new VehiclePropertySummaryDTO { Name = "0", Code = "0", Count = 0 });
                    returnMinPricesShowed = 0;
                }
            }
            else
            {
                // Walks the steps upward from 10000 and adds a step only if it covers some
                // vehicles, counting those at or below it; it stops at the first step covering the
                // whole set. For example, prices 8k, 15k and 25k give 10000 (1), 20000 (2) and
                // 30000 (3). Vehicles with a null price are never counted, so with any of them
                // present the loop runs through every step.
                stockSummary.MaxPriceSummary = new List<VehiclePropertySummaryDTO>();
                for (int i = 1; i < maxPricesShowed.Length; i++)
                {
                    if ((count = cVehiclesMaxPrice.Count(v => v.SalePrice <= maxPricesShowed[i])) > 0)
                    {
                        stockSummary.MaxPriceSummary.Add(new VehiclePropertySummaryDTO
                        {
                            Name = maxPricesShowed[i].ToCustomNumeric(),
                            Code = maxPricesShowed[i].ToString(),
                            Count = count
                        });

                        if (count == cVehiclesMaxPrice.Count())
                            break;
                    }
                }

                stockSummary.MinPriceSummary = new List<VehiclePropertySummaryDTO>();
                // Walks the steps downward, counting vehicles at or above each, and stops once all
                // are covered. With prices 8k, 15k and 25k it adds 20000 (1), 10000 (2) and 0 (3).
                // The list is therefore built in descending order.
                for (int i = minPricesShowed.Length - 1; i >= 0; i--)
                {
                    if ((count = cVehiclesMaxPrice.Count(v => v.SalePrice >= minPricesShowed[i])) > 0)
                    {
                        stockSummary.MinPriceSummary.Add(new VehiclePropertySummaryDTO
                        {
                            Name = minPricesShowed[i].ToCustomNumeric(),
                            Code = minPricesShowed[i].ToString(),
                            Count = count
                        });

                        if (count == cVehiclesMaxPrice.Count())
                            break;
                    }
                }

                if (filters != null && filters.maxprice != null)
                {
                    // Snaps the requested maximum to the smallest listed step at or above it, e.g.
                    // 25000 becomes 30000; if none qualifies the selection stays null.
                    VehiclePropertySummaryDTO findItem = stockSummary.MaxPriceSummary.FirstOrDefault(s => double.Parse(s.Code) >= filters.maxprice);
                    if (findItem != null)
                        returnMaxPricesShowed = decimal.Parse(findItem.Code);
                }

                if (filters != null && filters.minprice != null)
                {
                    // Runs while the list is still descending, so FirstOrDefault finds the largest
                    // step at or below the requested minimum, e.g. 15000 becomes 10000. That is
                    // why the ascending re-sort comes only after this lookup.
                    VehiclePropertySummaryDTO findItem = stockSummary.MinPriceSummary.FirstOrDefault(s => double.Parse(s.Code) <= filters.minprice);
                    if (findItem != null)
                        returnMinPricesShowed = decimal.Parse(findItem.Code);
                }

                stockSummary.MinPriceSummary = stockSummary.MinPriceSummary.OrderBy(x => int.Parse(x.Code)).ToList(); 
            }
            #endregion

            #region Max Km
            // Km steps use the same scheme as the maximum price: the set is computed without
            // maxkm, step 0 is skipped, and the walk stops at the first step covering every
            // vehicle.
            int[] maxKmsShowed = new int[] { 0, 10000, 20000, 30000, 40000, 50000, 60000, 70000, 80000, 90000, 100000, 150000, 200000, 300000, 500000 };

            double? returnMaxKmShowed = null;

            stockSummary.MaxKmSummary = new List<VehiclePropertySummaryDTO>();
            FilterStock = null;
            FilterStock = filters?.Copy().ClearProperty("maxkm");
            cVehiclesMaxPrice = GetStockFilteredDTO(FilterStock);

            for (int i = 1; i < maxKmsShowed.Length; i++)
            {
                if ((count = cVehiclesMaxPrice.Count(v => v.Km <= maxKmsShowed[i])) > 0)
                {
                    stockSummary.MaxKmSummary.Add(new VehiclePropertySummaryDTO
                    {
                        Name = maxKmsShowed[i].ToCustomNumeric(),
                        Code = maxKmsShowed[i].ToString(),
                        Count = count
                    });

                    if (count == cVehiclesMaxPrice.Count())
                        break;
                }
            }

            if (filters != null && filters.maxkm != null)
            {
                // Snaps the requested km limit to the smallest listed step at or above it.
                VehiclePropertySummaryDTO findItem = stockSummary.MaxKmSummary.FirstOrDefault(s => double.Parse(s.Code) >= filters.maxkm);
                if (findItem != null)
                    returnMaxKmShowed = double.Parse(findItem.Code);
            }
            #endregion

            #region Min Year
            double? returnMinYear = null;
            // YearsSummary is ascending, so this finds the earliest listed year at or after
            // minyear. For example, years 2018, 2020 and 2022 with minyear 2019 give 2020.
            if (filters != null && filters.minyear != null)
            {
                VehiclePropertySummaryDTO findItem = stockSummary.YearsSummary.FirstOrDefault(s => double.Parse(s.Name) >= filters.minyear);
                if (findItem != null)
                    returnMinYear = double.Parse(findItem.Name);
            }
            #endregion

            #region Ultimi Filtri
            // Echoes the current selections back; with a null filters object none of these
            // properties are set.
            if (filters != null)
            {
                stockSummary.IsAllStockTypeSelected = (!filters.newvehicles && !filters.usedvehicles && !filters.km0);
                stockSummary.IsNewTypeSelected = filters.newvehicles;
                stockSummary.IsUsedTypeSelected = filters.usedvehicles;
                stockSummary.IsKm0Selected = filters.km0;
                stockSummary.IsPromoSelected = filters.promo;

                stockSummary.IsFordAppovedSelected = filters.fordapproved;

                stockSummary.IsVicSelected = filters.vic;
                stockSummary.IsOnlyWithPhotoSelected = filters.onlywithphoto;
                stockSummary.IsYoungDriversFitsSelected = filters.youngdriversfits;
                stockSummary.IsContoVenditaSelected = filters.ContoVendita;
                stockSummary.LastSelectedBodyStyle = filters.bodystyle ?? "";
                stockSummary.LastSelectedBrand = filters.brand ?? "";
                stockSummary.LastSelectedModel = filters.model ?? "";
                stockSummary.LastSelectedFuel = filters.fuel ?? "";
                stockSummary.LastSelectedTransmission = filters.transmission ?? "";
                stockSummary.LastSelectedMinYear = returnMinYear != null ? returnMinYear.Value.ToString() : "";
                stockSummary.LastSelectedMaxKm = returnMaxKmShowed != null ? returnMaxKmShowed.Value.ToString() : "";
                stockSummary.LastSelectedMaxPrice = returnMaxPricesShowed != null ? (double?)returnMaxPricesShowed.Value : null;
                stockSummary.LastSelectedMinPrice = returnMinPricesShowed != null ? (double?)returnMinPricesShowed.Value : null;
                stockSummary.LastSelectedOrderBy = filters.orderby ?? "lastupdatedown";
                stockSummary.LastSelectedEmissionClass = filters.emissionclass ?? "";
                stockSummary.LastSelectedLicense = filters.license ?? "";
                stockSummary.LastSelectedLocation = filters.location ?? "";
                stockSummary.LastSelectedWarrantyCode = filters.warrantycode;
                stockSummary.LastSelectedCertification = filters.certificationcode;
                stockSummary.LastSelectedVehicleTypes = filters.vehicletypes;
            }
            #endregion

            return stockSummary;
        }

        /// <summary>
        /// Looks the vehicle up by UID in the stock, then fills its three accessory lists with
        /// descriptions from three separate provider calls; it returns null when the UID is not in
        /// the stock.
        /// </summary>
        public MotorCycle GetVehicle(long uid)
        {
            MotorCycle result = GetAllVehicles(true).AsQueryable().FirstOrDefault(v => v.UID == uid);

            if (result != null)
            {
                //prendo tutti gli allestimenti
                result.StandardAccessories = _dataProvider.GetStandardAccessories(result.UID).Select(s => s.Description).ToList();
                result.FreeAccessories = _dataProvider.GetFreeAccessories(result.UID).Select(s => s.Description).ToList();
                result.OptionalAccessories = _dataProvider.GetOptionalAccessories(result.UID).Select(s => s.Description).ToList();
            }

            return result;
        }

        /// <summary>
        /// Returns up to quantity distinct vehicles at random positions; a smaller stock, or
        /// repeated draws, yields fewer, and an empty stock yields an empty list.
        /// </summary>
        public List<MotorCycle> GetRandomVehicles(int quantity = 8)
        {
            List<MotorCycle> result = new List<MotorCycle>();
            List<MotorCycle> stock = GetAllVehicles(true).AsQueryable().ToList();

            if (stock != null && stock.Count() > 0)
            {
                List<int> indexes = GetRandomRangeIndexes(quantity, stock.Count());

                // Any exception while adding an index is swallowed, so that position is simply
                // skipped.
                foreach (int item in indexes)
                    try { result.Add(stock[item]); }
                    catch { }
            }

            return result;
        }

        /// <summary>
        /// Keeps only the vehicles whose UID is in ids, so unknown ids just produce no entry. A
        /// null orderBy or any unlisted key sorts by ascending price.
        /// </summary>
        public List<MotorCycle> GetFavourites(long[] ids, string orderBy = null)
        {
            IQueryable<MotorCycle> vPartList = GetAllVehicles(true).AsQueryable();

            vPartList = vPartList.Where(v => ids.Contains(v.UID));

            if (orderBy == null)
                orderBy = "priceup";

            switch (orderBy.ToLower())
            {
                case "priceup":
                    vPartList = vPartList.OrderBy(v => v.SalePrice);
                    break;
                case "pricedown":
                    vPartList = vPartList.OrderByDescending(v => v.SalePrice);
                    break;
                case "kmup":
                    vPartList = vPartList.OrderBy(v => v.Km);
                    break;
                case "kmdown":
                    vPartList = vPartList.OrderByDescending(v => v.Km);
                    break;
                case "modelup":
                    vPartList = vPartList.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                    break;
                case "modeldown":
                    vPartList = vPartList.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                    break;
                default:
                    vPartList = vPartList.OrderBy(v => v.SalePrice);
                    break;
            }

            return vPartList.ToList();
        }

        /// <summary>
        /// Picks up to quantity showcase vehicles, each with a real brand and at least one image.
        /// It can mix brands, put promo vehicles first or fall back to the first matches, and then
        /// sorts the chosen set.
        /// </summary>
        public List<MotorCycle> GetSampleVehicles(int quantity = 8, string macroUsageCode = "usata", bool iscommercial = false, bool mixVehicle = false, bool ispromo = false, OrderBy orderBy = OrderBy.lastupdatedown, string brand = "")
        {
            List<MotorCycle> result = null;

            IQueryable<MotorCycle> vPartList = GetAllVehicles(true).AsQueryable();

            #region filters

            vPartList = vPartList.Where(v => v.Brand != "n.d." && v.ImagesCount > 0);

            // Promo vehicles are split by the requested brand and removed from the main list. With
            // no brand given the brand-specific list is empty, since normalized brands are never
            // blank, and the other list holds every promo vehicle.
            IQueryable<MotorCycle> promoQueryList = vPartList.Where(w => w.IsPromo == true && w.Brand.ToLower() != (brand ?? "").ToLower());
            IQueryable<MotorCycle> promoBrandQueryList = vPartList.Where(w => w.IsPromo == true && w.Brand.ToLower() == (brand ?? "").ToLower());
            vPartList = vPartList.Where(w => w.IsPromo == false);

            if (!string.IsNullOrWhiteSpace(brand))
                vPartList = vPartList.Where(v => v.Brand.ToLower() == brand.ToLower());

            // Exact, case-sensitive comparison with the normalized label; the default keeps only
            // "usata".
            if (!string.IsNullOrWhiteSpace(macroUsageCode))
                vPartList = vPartList.Where(v => v.MacroUsageCode == macroUsageCode);

            if (iscommercial == true)
                vPartList = vPartList.Where(v => v.VehicleType == "R");

            // Runs only when the filtered list spans more than one brand. The first half is
            // quantity / 2 rounded down and the rest makes up the second part, e.g. 8 gives 4 and
            // 4, and 5 gives 2 and 3.
            if (mixVehicle == true && quantity > 1)
            {
                if (vPartList.Select(s => s.Brand).Distinct().ToList().Count() > 1)
                {
                    int firstQuantity = quantity / 2;
                    int secondQuantity = quantity - firstQuantity;

                    // Sorting by a fresh Guid per element shuffles the list before taking items.
                    result = vPartList.OrderBy(o => Guid.NewGuid()).Take(firstQuantity).ToList();

                    // If the random first half already mixes brands, more random vehicles not yet
                    // picked are added. The next step adds more again, so the list can exceed
                    // quantity until the final Take trims it.
                    if (result.Select(s => s.Brand).Distinct().ToList().Count() > 1) // if I have vehicle in result dataset with different brand, then I pick up a single brand of this groups of brand to have a larger pick
                        result.AddRange(vPartList.Where(w => !result.Contains(w)).OrderBy(o => Guid.NewGuid()).Take(secondQuantity).ToList());

                    // The first brand found in the current picks; the following step adds vehicles
                    // of any other brand.
                    string resbrand = result.Select(s => s.Brand).Distinct().FirstOrDefault();

                    result.AddRange(vPartList.Where(w => w.Brand != resbrand && !result.Contains(w)).OrderBy(o => Guid.NewGuid()).ToList().Take(secondQuantity));
                }
            }
            #endregion

            #region promo section

            // When ispromo is set, any result from the brand mix is replaced. Promo vehicles of
            // the requested brand come first, then other promo vehicles, then non-promo ones. For
            // example, quantity 8 with 3 brand promos and 2 others gives 3, then 2, then 3 from
            // the main list.
            if (ispromo == true)
            {
                if (promoBrandQueryList.Count() >= quantity)
                {
                    result = promoBrandQueryList.Take(quantity).ToList();
                }
                else
                {
                    result = promoBrandQueryList.ToList();
                    result.AddRange(promoQueryList.Take(quantity - promoBrandQueryList.Count()).ToList());
                    if (result.Count < quantity)
                        result.AddRange(vPartList.Take(quantity - result.Count).ToList());
                }
            }
            #endregion
            // Without a result from the mix or promo steps, the first quantity matches in stock
            // order are taken before sorting, so the ordering below only rearranges those.
            vPartList = result != null ? result.AsQueryable() : vPartList.Take(quantity);
            switch (orderBy)
            {
                case OrderBy.priceup:
                    vPartList = vPartList.OrderBy(v => v.SalePrice);
                    break;
                case OrderBy.pricedown:
                    vPartList = vPartList.OrderByDescending(v => v.SalePrice);
                    break;
                case OrderBy.kmup:
                    vPartList = vPartList.OrderBy(v => v.Km);
                    break;
                case OrderBy.kmdown:
                    vPartList = vPartList.OrderByDescending(v => v.Km);
                    break;
                case OrderBy.modelup:
                    vPartList = vPartList.OrderBy(v => v.Brand).ThenBy(v => v.Model);
                    break;
                case OrderBy.modeldown:
                    vPartList = vPartList.OrderByDescending(v => v.Brand).ThenByDescending(v => v.Model);
                    break;
                case OrderBy.lastupdateup:
                    // These cases sort by LastUpdate, whereas GetStockFilteredDTO sorts by
                    // InsertionDate.
                    vPartList = vPartList.OrderBy(v => v.LastUpdate);
                    break;
                case OrderBy.lastupdatedown:
                    vPartList = vPartList.OrderByDescending(v => v.LastUpdate);
                    break;
                default:
                    vPartList = vPartList.OrderBy(v => v.SalePrice);
                    break;
            }

            // Trims the list to quantity after sorting, which matters when the brand mix added
            // more than asked.
            return vPartList.Take(quantity).ToList();
        }

        /// <summary>
        /// Gathers up to max vehicles similar to the given one through stages that each run only
        /// while the list is short, keyed by UID so no vehicle appears twice and the reference
        /// vehicle itself is left out. Returns empty when the UID is not found.
        /// </summary>
        public List<MotorCycle> GetSameVehicles(long sameVehicleUID, int max = 8, string onlyMacroUsageCode = "", bool sameBodyCode = false, bool sameBodyNearPrice = true, bool sameBodyAndFuel = false, bool sameBodyAndTransmission = false, bool SameBody = false, bool onlyNearPrive = false, bool randomVehicle = false, bool onlyWithPhoto = false)
        {
            Dictionary<long, MotorCycle> dictionarySameVehicles = new Dictionary<long, MotorCycle>();
            MotorCycle vehicle = GetVehicle(sameVehicleUID);

            if (vehicle != null)
            {
                IQueryable<MotorCycle> vPartList = GetAllVehicles(true).AsQueryable();

                // The usage, body and photo filters narrow only the first stage; every later stage
                // reloads the full stock and ignores them.
                if (!string.IsNullOrEmpty(onlyMacroUsageCode))
                    if (onlyMacroUsageCode == "nuova" || onlyMacroUsageCode == "usata" || onlyMacroUsageCode == "km 0")
                        vPartList = vPartList.Where(v => v.MacroUsageCode == onlyMacroUsageCode);

                if (sameBodyCode)
                    vPartList = vPartList.Where(v => v.BodyStyle == vehicle.BodyStyle);

                if (onlyWithPhoto)
                    vPartList = vPartList.Where(v => v.ImagesCount > 0);

                if (sameBodyNearPrice)
                {
                    // Same body style, case-insensitively, and a price within 3000 either way,
                    // bounds included: a 10000 reference accepts 7000 to 13000.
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
                        // Here Add is used without a ContainsKey check, so it relies on UIDs being
                        // unique in the stock; a repeated UID makes Add throw.
                        dictionarySameVehicles.Add(item.UID, item);
                        // Stops once the dictionary reaches max. With max 0, one vehicle is still
                        // added before the check breaks.
                        if (dictionarySameVehicles.Count > max - 1)
                            break;
                    }
                }

                // Only for type "R" vehicles: fills up with any other "R" vehicle whatever the
                // option flags say. The later stages require a vehicle that is not "R", so the two
                // paths never mix.
                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() == "R")
                {
                    vPartList = GetAllVehicles(true).AsQueryable();
                    vPartList = vPartList.Where(v => v.UID != vehicle.UID && v.VehicleType.ToUpper() == "R");

                    foreach (var item in vPartList.ToList())
                    {
                        if (dictionarySameVehicles.ContainsKey(item.UID) == false)
                            dictionarySameVehicles.Add(item.UID, item);

                        if (dictionarySameVehicles.Count > max - 1)
                            break;
                    }
                }

                // Opt-in stage for vehicles not of type "R": same body style and same fuel,
                // case-insensitive; the next three stages follow the same pattern with other
                // criteria.
                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && sameBodyAndFuel == true)
                {
                    vPartList = GetAllVehicles(true).AsQueryable();
                    vPartList = vPartList.Where(v => v.UID != vehicle.UID
                                                    && v.BodyStyle.ToLower() == vehicle.BodyStyle.ToLower()
                                                    && v.Fuel.ToLower() == vehicle.Fuel.ToLower());

                    foreach (var item in vPartList.ToList())
                    {
                        if (dictionarySameVehicles.ContainsKey(item.UID) == false)
                            dictionarySameVehicles.Add(item.UID, item);

                        if (dictionarySameVehicles.Count > max - 1)
                            break;
                    }
                }

                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && sameBodyAndTransmission == true)
                {
                    vPartList = GetAllVehicles(true).AsQueryable();
                    vPartList = vPartList.Where(v => v.UID != vehicle.UID
                                                    && v.BodyStyle.ToLower() == vehicle.BodyStyle.ToLower()
                                                    && v.Transmission.ToLower() == vehicle.Transmission.ToLower());

                    foreach (var item in vPartList.ToList())
                    {
                        if (dictionarySameVehicles.ContainsKey(item.UID) == false)
                            dictionarySameVehicles.Add(item.UID, item);

                        if (dictionarySameVehicles.Count > max - 1)
                            break;
                    }
                }

                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && SameBody == true)
                {
                    vPartList = GetAllVehicles(true).AsQueryable();
                    vPartList = vPartList.Where(v => v.UID != vehicle.UID && v.BodyStyle.ToLower() == vehicle.BodyStyle.ToLower());

                    foreach (var item in vPartList.ToList())
                    {
                        if (dictionarySameVehicles.ContainsKey(item.UID) == false)
                            dictionarySameVehicles.Add(item.UID, item);

                        if (dictionarySameVehicles.Count > max - 1)
                            break;
                    }
                }

                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && onlyNearPrive == true)
                {
                    vPartList = GetAllVehicles(true).AsQueryable();
                    vPartList = vPartList.Where(v => v.UID != vehicle.UID
                                                   && (
                                                        (v.SalePrice <= vehicle.SalePrice
                                                        && v.SalePrice >= vehicle.SalePrice - 3000)
                                                        ||
                                                        (v.SalePrice >= vehicle.SalePrice
                                                        && v.SalePrice <= vehicle.SalePrice + 3000)
                                                    ));

                    foreach (var item in vPartList.ToList())
                    {
                        if (dictionarySameVehicles.ContainsKey(item.UID) == false)
                            dictionarySameVehicles.Add(item.UID, item);

                        if (dictionarySameVehicles.Count > max - 1)
                            break;
                    }
                }

                // Last resort: up to 500 random draws from the full stock, skipping the reference
                // vehicle and those already chosen, so the result can still fall short of max.
                if (dictionarySameVehicles.Count < max && vehicle.VehicleType.ToUpper() != "R" && randomVehicle == true)
                {
                    List<MotorCycle> allVehicles = GetAllVehicles(true);
                    Random rnd = new Random((int)DateTime.Now.Ticks);
                    int count = 500;
                    while (dictionarySameVehicles.Count < max && count > 0)
                    {
                        MotorCycle vr = allVehicles[rnd.Next(0, allVehicles.Count)];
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
        /// Builds a space-separated label from the active filters. Only the first of the new, used
        /// and km 0 flags is named, in that order. H1 mode adds just body style, brand and model
        /// after that word.
        /// </summary>
        public string FiltersParametersToString(FiltersDTO filters, bool onlyForH1Tags = false)
        {
            List<string> filtersFounds = new List<string>();
            if (onlyForH1Tags)
            {
                if (filters.newvehicles == true)
                    filtersFounds.Add("Nuove");
                else if (filters.usedvehicles == true)
                    filtersFounds.Add("Usate");
                else if (filters.km0 == true)
                    filtersFounds.Add("Km0");

                if (!string.IsNullOrEmpty(filters.bodystyle))
                    filtersFounds.Add(filters.bodystyle.ToTitleCase());
                if (!string.IsNullOrEmpty(filters.brand))
                    filtersFounds.Add(filters.brand.ToTitleCase());
                if (!string.IsNullOrEmpty(filters.model))
                    filtersFounds.Add(filters.model.ToTitleCase());
            }
            else
            {
                if (filters.newvehicles == true)
                    filtersFounds.Add("Nuove");
                else if (filters.usedvehicles == true)
                    filtersFounds.Add("Usate");
                else if (filters.km0 == true)
                    filtersFounds.Add("Km0");

                if (filters.certificationcode != null)
                {
                    // Only two certification values produce text; any other code adds nothing.
                    switch (filters.certificationcode)
                    {
                        case (int)Certification.Approved:
                            filtersFounds.Add("Triumph Approved");
                            break;
                        case (int)Certification.ReGeneration:
                            filtersFounds.Add("Triumph Re-Generation");
                            break;
                        default:
                            break;
                    }
                }

                if (filters.fordapproved == true)
                    filtersFounds.Add("Ford Approved");

                if (!string.IsNullOrEmpty(filters.bodystyle))
                    filtersFounds.Add(filters.bodystyle.ToTitleCase());
                if (!string.IsNullOrEmpty(filters.brand))
                    filtersFounds.Add(filters.brand.ToTitleCase());
                if (!string.IsNullOrEmpty(filters.model))
                    filtersFounds.Add(filters.model.ToTitleCase());

                if (!string.IsNullOrEmpty(filters.fuel))
                    filtersFounds.Add(filters.fuel.ToTitleCase());
                if (!string.IsNullOrEmpty(filters.transmission))
                    filtersFounds.Add(filters.transmission.ToTitleCase());

                // Year, km and price parts are prefixed with Italian words, and km and price
                // values are passed through ToCustomNumeric.
                if (filters.minyear != null)
                    filtersFounds.Add("Dal " + filters.minyear);

                if (filters.maxkm != null)
                    filtersFounds.Add("Fino a " + filters.maxkm.ToCustomNumeric() + " km");

                if (filters.maxprice != null)
                    filtersFounds.Add("Fino a Euro " + filters.maxprice.ToCustomNumeric());

                if (filters.minprice != null)
                    filtersFounds.Add("Da Euro " + filters.minprice.ToCustomNumeric());

                if(filters.youngdriversfits)
                    filtersFounds.Add("Per Neopatentati");

                if (filters.dwa)
                    filtersFounds.Add("Das WeltAuto");

                if (filters.psp)
                    filtersFounds.Add("Prima Scelta :plus");
            }
            return string.Join(" ", filtersFounds);
        }

        /// <summary>
        /// Returns one key's value, or "" when it is absent, or all values joined with spaces when
        /// no key is given. A key holding several values yields them comma-joined, as
        /// NameValueCollection returns them.
        /// </summary>
        public string QueryStringParametersToString(NameValueCollection query, string onlyForKey = "")
        {
            string result = "";

            // HasKeys is false when every entry has a null key, as with a bare "?abc", so such a
            // query returns "".
            if (query != null && query.HasKeys() && query.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(onlyForKey))
                {
                    result = query[onlyForKey] ?? "";
                }
                else
                {
                    List<string> filtersFounds = new List<string>();
                    foreach (string key in query.AllKeys)
                        filtersFounds.Add(query[key]);

                    result = string.Join(" ", filtersFounds);
                }
            }
            return result;
        }
    }
}
