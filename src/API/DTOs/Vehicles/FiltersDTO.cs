/*
 * Describes a vehicle search as a flat set of optional filter values and adds the helpers needed
 * to reuse it. GetHashCode treats null or empty strings, null numbers and false flags as absent,
 * and folds the rest of a chosen subset of properties into one number. Copy makes a shallow
 * property-by-property duplicate, ClearProperty unsets one property chosen by name, and
 * GetVehicleTypes turns the numeric vehicletypes codes into one-letter codes. ClearProperty
 * changes the instance it is called on, so Copy is the way to derive a variant without touching
 * the original.
 */
using Zalrador.Core.Services.MultiTenancy;
using System;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Vehicles
{
    public class FiltersDTO
    {
        public string brand { get; set; }
        public string model { get; set; }
        public string bodystyle { get; set; }
        public string fuel { get; set; }
        public string transmission { get; set; }
        public double? maxprice { get; set; }
        public double? minyear { get; set; }
        public double? minyearrange { get; set; }
        public double? maxyearrange { get; set; }
        public double? maxkm { get; set; }
        public bool km0 { get; set; }
        public bool businesscar { get; set; }
        public bool psp { get; set; }
        public bool dwa { get; set; }
        public bool commercial { get; set; }
        public bool newvehicles { get; set; }
        public bool usedvehicles { get; set; }
        public bool porscheapproved { get; set; }
        public bool fordapproved { get; set; }
        public bool fordprotect { get; set; }
        public string orderby { get; set; }
        /// <summary>
        /// Nullable, so an unset page differs from any page number; page takes part in the hash
        /// while pageSize does not.
        /// </summary>
        public int? page { get; set; }
        public bool uselast { get; set; }
        public bool mobilecontext { get; set; }
        public bool youngdriversfits { get; set; }
        public string colourbase { get; set; }
        public string emissionclass { get; set; }
        public string bidsData { get; set; }
        public string rentData { get; set; }
        public string license { get; set; }
        public string location { get; set; }
        public string modelYear { get; set; }
        public string usageTypeCode { get; set; }
        public string usageType { get; set; }
        /// <summary>
        /// Plain int, so it reads 0 when never set; Copy carries it over but GetHashCode ignores
        /// it.
        /// </summary>
        public int pageSize { get; set; }
        public bool vic { get; set; }
        public string vehicletype { get; set; }
        /// <summary>
        /// Numeric type codes read by GetVehicleTypes, where only the codes 0 to 5 produce a
        /// letter.
        /// </summary>
        public List<int> vehicletypes { get; set; }
        public bool promo { get; set; }
        public bool onlywithphoto { get; set; }
        public bool ContoVendita { get; set; }
        public int? warrantycode { get; set; }
        public int? certificationcode { get; set; }
        public double? advancePayment { get; set; }
        public double? importRata { get; set; }
        public bool UsedAndBusinsessCarsAsASingleStock { get; set; }
        public double? lat { get; set; }
        public double? lng { get; set; }
        public string carline { get; set; }
        public bool racecar { get; set; }
        public bool eco { get; set; }
        public int? doors { get; set; }
        public int? seats { get; set; }
        public double? minUsedPriceEvaluation { get; set; }
        public double? maxUsedPriceEvaluation { get; set; }
        public int? statuscode { get; set; }
        public int? claimablevat { get; set; }
        public string traction { get; set; }
        public string promolabel { get; set; }
        public bool haslesaphotos { get; set; }
        public bool haslesavideos { get; set; }
        public string campoLibero { get; set; }
        public double? minprice { get; set; }
        public bool isvatexcluded { get; set; }

        #region readonly props
        /// <summary>
        /// Starts as 0, 2, 4 on every new instance, so it feeds GetHashCode even when no caller
        /// sets it; Copy hands the same list object to the copy.
        /// </summary>
        public List<int> statuscodeList { get; set; } = new List<int>() { 0, 2, 4 };
        #endregion

        /// <summary>
        /// For each hashed property in a fixed order, multiplies by 7 and adds that property's hash
        /// when the value is present; absent values still multiply by 7, so a property's position
        /// in the chain changes the result. Only part of the properties take part: for instance
        /// emissionclass, license, minprice, pageSize and vehicletype do not, so filters differing
        /// only in those give the same number. Int arithmetic wraps on overflow unless the build
        /// enables checked arithmetic.
        /// </summary>
        public override int GetHashCode()
        {
            // Example: with brand and model both unset the value goes 13, then 91, then 637 after
            // the first two steps.
            int hash = 13;

            // Strings count only when non-empty, so null and "" hash alike; on .NET Core string
            // hash codes are randomized per process, so the result should not be stored or
            // compared across runs.
            hash = !String.IsNullOrEmpty(this.brand) ? (hash * 7) + this.brand.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.model) ? (hash * 7) + this.model.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.bodystyle) ? (hash * 7) + this.bodystyle.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.transmission) ? (hash * 7) + this.transmission.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.fuel) ? (hash * 7) + this.fuel.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.colourbase) ? (hash * 7) + this.colourbase.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.orderby) ? (hash * 7) + this.orderby.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.location) ? (hash * 7) + this.location.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.modelYear) ? (hash * 7) + this.modelYear.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.carline) ? (hash * 7) + this.carline.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.traction) ? (hash * 7) + this.traction.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.promolabel) ? (hash * 7) + this.promolabel.GetHashCode() : (hash * 7);
            // Nullable numbers count whenever they have a value, so a filter of 0 is hashed as
            // present and gives a different result from null.
            hash = this.maxprice != null ? (hash * 7) + this.maxprice.Value.GetHashCode() : (hash * 7);
            hash = this.minyear != null ? (hash * 7) + this.minyear.Value.GetHashCode() : (hash * 7);
            hash = this.maxkm != null ? (hash * 7) + this.maxkm.Value.GetHashCode() : (hash * 7);
            // Flags count only when true; a false flag adds nothing beyond the multiplication.
            hash = this.km0 ? (hash * 7) + this.km0.GetHashCode() : (hash * 7);
            hash = this.businesscar ? (hash * 7) + this.businesscar.GetHashCode() : (hash * 7);
            hash = this.racecar ? (hash * 7) + this.racecar.GetHashCode() : (hash * 7);
            hash = this.psp ? (hash * 7) + this.psp.GetHashCode() : (hash * 7);
            hash = this.dwa ? (hash * 7) + this.dwa.GetHashCode() : (hash * 7);
            hash = this.commercial ? (hash * 7) + this.commercial.GetHashCode() : (hash * 7);
            hash = this.newvehicles ? (hash * 7) + this.newvehicles.GetHashCode() : (hash * 7);
            hash = this.usedvehicles ? (hash * 7) + this.usedvehicles.GetHashCode() : (hash * 7);
            hash = this.porscheapproved ? (hash * 7) + this.porscheapproved.GetHashCode() : (hash * 7);
            hash = this.youngdriversfits ? (hash * 7) + this.youngdriversfits.GetHashCode() : (hash * 7);
            hash = this.page != null ? (hash * 7) + this.page.Value.GetHashCode() : (hash * 7);
            hash = this.warrantycode != null ? (hash * 7) + this.warrantycode.Value.GetHashCode() : (hash * 7);
            hash = this.statuscode != null ? (hash * 7) + this.statuscode.Value.GetHashCode() : (hash * 7);
            // Lists are hashed through their comma-joined text, so order matters: 0, 2, 4 gives
            // "0,2,4" while 4, 2, 0 gives another string; a null list and an empty list both take
            // the plain multiply branch.
            hash = (this.statuscodeList != null && this.statuscodeList.Count > 0) ? (hash * 7) + String.Join(",", this.statuscodeList).GetHashCode() : (hash * 7);
            hash = (this.vehicletypes != null && this.vehicletypes.Count > 0) ? (hash * 7) + String.Join(",", this.vehicletypes).GetHashCode() : (hash * 7);
            hash = this.claimablevat != null ? (hash * 7) + this.claimablevat.Value.GetHashCode() : (hash * 7);
            hash = this.lat != null ? (hash * 7) + this.lat.Value.GetHashCode() : (hash * 7);
            hash = this.lng != null ? (hash * 7) + this.lng.Value.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.usageTypeCode) ? (hash * 7) + this.usageTypeCode.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.usageType) ? (hash * 7) + this.usageType.GetHashCode() : (hash * 7);
            hash = this.importRata != null ? (hash * 7) + this.importRata.Value.GetHashCode() : (hash * 7);
            hash = this.doors != null ? (hash * 7) + this.doors.Value.GetHashCode() : (hash * 7);
            hash = this.seats != null ? (hash * 7) + this.seats.Value.GetHashCode() : (hash * 7);
            hash = this.minUsedPriceEvaluation != null ? (hash * 7) + this.minUsedPriceEvaluation.Value.GetHashCode() : (hash * 7);
            hash = this.maxUsedPriceEvaluation != null ? (hash * 7) + this.maxUsedPriceEvaluation.Value.GetHashCode() : (hash * 7);
            hash = this.haslesaphotos ? (hash * 7) + this.haslesaphotos.GetHashCode() : (hash * 7);
            hash = this.haslesavideos ? (hash * 7) + this.haslesavideos.GetHashCode() : (hash * 7);
            hash = !String.IsNullOrEmpty(this.campoLibero) ? (hash * 7) + this.campoLibero.GetHashCode() : (hash * 7);

            return hash;
        }

        /// <summary>
        /// Returns a new instance whose properties are assigned one by one from this one. The copy
        /// is shallow: statuscodeList and vehicletypes are the same List objects, so adding to
        /// either list through the copy also changes the original. A property added to the class
        /// has to be added here by hand, or copies will lose its value.
        /// </summary>
        public FiltersDTO Copy()
        {
            FiltersDTO result = null;

            if (this != null)
            {
                result = new FiltersDTO();

                result.brand = this.brand;
                result.model = this.model;
                result.bodystyle = this.bodystyle;
                result.fuel = this.fuel;
                result.transmission = this.transmission;
                result.maxprice = this.maxprice;
                result.minyear = this.minyear;
                result.maxkm = this.maxkm;
                result.km0 = this.km0;
                result.businesscar = this.businesscar;
                result.psp = this.psp;
                result.dwa = this.dwa;
                result.commercial = this.commercial;
                result.newvehicles = this.newvehicles;
                result.usedvehicles = this.usedvehicles;
                result.porscheapproved = this.porscheapproved;
                result.orderby = this.orderby;
                result.page = this.page;
                result.uselast = this.uselast;
                result.youngdriversfits = this.youngdriversfits;
                result.colourbase = this.colourbase;
                result.emissionclass = this.emissionclass;
                result.bidsData = this.bidsData;
                result.rentData = this.rentData;
                result.location = this.location;
                result.modelYear = this.modelYear;
                result.fordapproved = this.fordapproved;
                result.vic = this.vic;
                result.onlywithphoto = this.onlywithphoto;
                result.advancePayment = this.advancePayment;
                result.importRata = this.importRata;
                result.warrantycode = this.warrantycode;
                result.statuscode = this.statuscode;
                // Shares the list reference; give the copy a new list before changing its contents
                // if the original must stay as it is.
                result.statuscodeList = this.statuscodeList;
                result.vehicletypes = this.vehicletypes;
                result.lat = this.lat;
                result.lng = this.lng;
                result.promo = this.promo;
                result.certificationcode = this.certificationcode;
                result.carline = this.carline;
                result.usageTypeCode = this.usageTypeCode;
                result.usageType = this.usageType;
                result.racecar = this.racecar;
                result.eco = this.eco;
                result.doors = this.doors;
                result.seats = this.seats;
                result.minUsedPriceEvaluation = this.minUsedPriceEvaluation;
                result.maxUsedPriceEvaluation = this.maxUsedPriceEvaluation;
                result.traction = this.traction;
                result.claimablevat = this.claimablevat;
                result.promolabel = this.promolabel;
                result.haslesaphotos = this.haslesaphotos;
                result.haslesavideos = this.haslesavideos;
                result.minyearrange = this.minyearrange;
                result.maxyearrange = this.maxyearrange;
                result.campoLibero = this.campoLibero;
                result.minprice = this.minprice;
                result.isvatexcluded = this.isvatexcluded;
                result.ContoVendita = this.ContoVendita;
                result.fordprotect = this.fordprotect;
                result.license = this.license;
                result.pageSize = this.pageSize;
                result.vehicletype = this.vehicletype;
                result.mobilecontext = this.mobilecontext;
                result.UsedAndBusinsessCarsAsASingleStock = this.UsedAndBusinsessCarsAsASingleStock;
            }

            return result;
        }

        /// <summary>
        /// Sets the public property with exactly this name to null through reflection and returns
        /// this same instance for chaining, so the object it is called on is changed. If no public
        /// property has that name, GetProperty yields null and the SetValue call throws. Example:
        /// ClearProperty("brand") leaves brand null, which GetHashCode then treats as absent.
        /// </summary>
        public FiltersDTO ClearProperty(string propName)
        {
            typeof(FiltersDTO).GetProperty(propName).SetValue(this, null);

            return this;
        }

        /// <summary>
        /// Builds one letter per entry of vehicletypes, in list order and keeping duplicates; codes
        /// outside 0 to 5 add nothing. Example: 1, 4, 9, 1 gives C, M, C. A null or empty
        /// vehicletypes yields an empty list, not null.
        /// </summary>
        public List<string> GetVehicleTypes()
        {
            List<string> result = new List<string>();
            if (this.vehicletypes != null && this.vehicletypes.Count > 0)
            {
                foreach (var item in this.vehicletypes)
                {
                    switch (item)
                    {
                        case 0: result.Add("A"); break; //autovetture
                        case 1: result.Add("C"); break; //commerciali
                        case 2: result.Add("F"); break; //furgoni
                        case 3: result.Add("R"); break; //rimorchi
                        case 4: result.Add("M"); break; //motocicli
                        case 5: result.Add("B"); break; //altro
                    }
                }
            }
            return result;
        }
    }
}
