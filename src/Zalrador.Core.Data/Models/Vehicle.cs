/*
 * Defines the car entity shared by the stock and sold tables, its JSON-stored bid and rent
 * payloads, a value key for matching identical cars, and a comparer that matches cars by UID.
 * VehiclesDbContext.MapVehicle decides which members are columns. The rest, such as Scarcity,
 * TotalDiscount and the accessory lists, are filled at run time and come back at their defaults
 * from a database read.
 */
using System;
using System.Collections.Generic;

namespace Zalrador.Core.Data.Models
{
    /// <summary>
    /// A car of a dealer's stock (table Vehicles; sold cars: table VehiclesSold).
    /// </summary>
    public class Vehicle
    {
        /// <summary>
        /// ID is the table key and is never database-generated. UID is a separate indexed long; the
        /// providers look cars up by it, and VehicleEqualityComparer compares it.
        /// </summary>
        public int ID { get; set; }
        public long UID { get; set; }
        public int IDDealer { get; set; }

        public string Brand { get; set; }
        public int? BrandCode { get; set; }
        public string Model { get; set; }
        public int? ModelCode { get; set; }
        public string ModelGroup { get; set; }
        public string ModelYear { get; set; }
        public string Version { get; set; }
        public string Carline { get; set; }
        public string ChassisID { get; set; }

        public string VehicleType { get; set; }
        public string BodyStyle { get; set; }
        public string BodyStyleCode { get; set; }
        public string Length { get; set; }
        public int? Doors { get; set; }
        public int? Seats { get; set; }

        public string Fuel { get; set; }
        public string FuelCode { get; set; }
        public string Transmission { get; set; }
        public string TransmissionCode { get; set; }
        public string Traction { get; set; }
        public string TractionCode { get; set; }
        public string EmissionClass { get; set; }
        public string Colour { get; set; }
        public string ColourBase { get; set; }
        public string InteriorsColour { get; set; }

        public string MacroUsageCode { get; set; }
        public string UsageType { get; set; }
        public string UsageTypeCode { get; set; }
        public int? StatusCode { get; set; }
        public string StatusDescription { get; set; }

        public int? RegistrationYear { get; set; }
        public int? Km { get; set; }
        public DateTime? LastUpdate { get; set; }
        public DateTime? InsertionDate { get; set; }

        public int? ImagesCount { get; set; }
        public string[] ImagesDataSize { get; set; }

        public string Location { get; set; }
        public int? LocationID { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double DistanceFromATarget { get; set; }

        public string Warranty { get; set; }
        public int? WarrantyCode { get; set; }
        public int? ClaimableVAT { get; set; }
        public bool? IsVATExcluded { get; set; }
        public bool? IsYoungDriverFit { get; set; }
        public bool? IsRaceCar { get; set; }
        public bool? HasLESAPhotos { get; set; }
        public bool? HasLESAVideos { get; set; }

        /// <summary>
        /// IsPromo is a string here, unlike the bool on MotorCycle, so tests on it compare text.
        /// </summary>
        public string IsPromo { get; set; }
        public string PromoLabel { get; set; }
        public string CampoLibero { get; set; }
        public int Scarcity { get; set; }
        public bool visible { get; set; }

        public double? RetailPrice { get; set; }
        public double? SalePrice { get; set; }
        public double? OptionalPrice { get; set; }
        public double? RetailPricePrimaryDiscount { get; set; }
        public double? RetailPriceSecondaryDiscount { get; set; }
        public double? RetailPriceThirdDiscount { get; set; }
        public string RetailPricePrimaryDiscountLabel { get; set; }
        public string RetailPriceSecondaryDiscountLabel { get; set; }
        public double TotalDiscount { get; set; }

        public bool HasDiscountOverride { get; set; }
        public bool HasFinancingOverride { get; set; }
        public bool HasWellaVioFinancing { get; set; }
        /// <summary>
        /// HasBidsData is a stored column of its own, separate from the BidsData JSON, and this
        /// class does not keep the two in step.
        /// </summary>
        public bool HasBidsData { get; set; }
        public string DiscountDescription { get; set; }
        public string FinancingDescription { get; set; }
        public string TermsOfSale { get; set; }

        public double? MonthlyPayment { get; set; }
        public double? Advance { get; set; }
        public double? TAN { get; set; }
        public double? TAEG { get; set; }
        public double? VFG { get; set; }
        public double? PriceFinanziamento { get; set; }
        public int? LoanTerm { get; set; }
        public string PriceFinanziamentoLabel { get; set; }
        public float? PF_ValoreRata { get; set; }

        public VehicleBidsData BidsData { get; set; }
        public VehicleRentData RentData { get; set; }

        /// <summary>
        /// These six lists have no initializer, so they are null until a service sets them.
        /// Accessories and Optional below start as empty lists instead.
        /// </summary>
        public List<string> StandardAccessories { get; set; }
        public List<string> FreeAccessories { get; set; }
        public List<string> OptionalAccessories { get; set; }
        public List<VehicleAccessory> StandardAccessoriesEx { get; set; }
        public List<VehicleAccessory> FreeAccessoriesEx { get; set; }
        public List<VehicleAccessory> OptionalAccessoriesEx { get; set; }

        /// <summary>The standard accessories of the row (filled by the provider).</summary>
        public List<VehicleAccessoryStandard> Accessories { get; set; } = new List<VehicleAccessoryStandard>();

        /// <summary>The optional accessories of the row (filled by the provider).</summary>
        public List<VehicleAccessory> Optional { get; set; } = new List<VehicleAccessory>();

        /// <summary>
        /// The factory identity of a car: Brand|Model|Version|Colour|InteriorsColour|BodyStyle.
        /// </summary>
        public VehicleFactoryKey GetFactoryKey()
        {
            // Record equality compares the six strings ordinally and case-sensitively, nulls
            // included. For example, two cars that match in brand, model, version and colours but
            // have BodyStyle "SUV" and null give different keys. BodyStyle has no column, so a key
            // built from a freshly loaded row carries null there until a service sets it.
            return new VehicleFactoryKey(Brand, Model, Version, Colour, InteriorsColour, BodyStyle);
        }
    }

    /// <summary>
    /// BidsData and RentData are stored as JSON of these shapes, for example {"Type":"..."} for
    /// rent. Properties added to these classes later read as null from older rows.
    /// </summary>
    public class VehicleBidsData
    {
        public List<VehicleBid> Bids { get; set; }
    }

    public class VehicleBid
    {
        public string Name { get; set; }
    }

    public class VehicleRentData
    {
        public string Type { get; set; }
    }

    /// <summary>
    /// A key with value equality, for grouping identical cars (scarcity).
    /// </summary>
    public record VehicleFactoryKey(string Brand, string Model, string Version, string Colour, string InteriorsColour, string BodyStyle);

    /// <summary>
    /// Vehicles are the same when their UID is.
    /// </summary>
    public class VehicleEqualityComparer : IEqualityComparer<Vehicle>
    {
        public bool Equals(Vehicle x, Vehicle y)
        {
            // The same reference, including two nulls, is equal, and exactly one null is unequal.
            // Otherwise only UID counts, so rows with different IDs but equal UIDs match.
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            return x != null && y != null && x.UID == y.UID;
        }

        public int GetHashCode(Vehicle obj)
        {
            // Reads obj.UID directly, so obj must not be null. The hash follows UID just as Equals
            // does, which keeps equal cars in one bucket.
            return obj.UID.GetHashCode();
        }
    }
}
