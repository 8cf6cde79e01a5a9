using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrador.Core.Data.Models
{
    /// <summary>
    /// A motorcycle of a dealer's stock (table MotorCycles); the service fills the computed members.
    /// </summary>
    public class MotorCycle
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long UID { get; set; }
        public int DealerID { get; set; }
        public int? GroupedID { get; set; }
        public string CodConc { get; set; }
        public string ubicazione { get; set; }

        public string Brand { get; set; }
        public int? BrandCode { get; set; }
        public string Model { get; set; }
        public int? ModelCode { get; set; }
        public string Version { get; set; }
        public string VehicleType { get; set; }
        public string BodyStyle { get; set; }
        public string Fuel { get; set; }
        public string Transmission { get; set; }
        public string EmissionClass { get; set; }
        public string License { get; set; }
        public string LicenseCode { get; set; }
        public string Location { get; set; }
        public string Warranty { get; set; }
        public int? WarrantyCode { get; set; }
        public int? UsageTypeCode { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public DateTime? InsertionDate { get; set; }
        public DateTime? LastUpdate { get; set; }
        public int? Km { get; set; }
        public decimal? SalePrice { get; set; }
        public bool IsPromo { get; set; }
        public Certification enumCert { get; set; }

        [NotMapped]
        public string MacroUsageCode { get; set; }
        [NotMapped]
        public int ImagesCount { get; set; }
        [NotMapped]
        public bool HasPhoto { get; set; }
        [NotMapped]
        public double DistanceFromATarget { get; set; }
        [NotMapped]
        public List<string> StandardAccessories { get; set; }
        [NotMapped]
        public List<string> FreeAccessories { get; set; }
        [NotMapped]
        public List<string> OptionalAccessories { get; set; }
    }

    /// <summary>
    /// The certification of a motorcycle; the values are FiltersDTO.certificationcode.
    /// </summary>
    public enum Certification
    {
        Triumph = 0,
        Approved = 1,
        ReGeneration = 2
    }

    /// <summary>
    /// An accessory of a motorcycle (table MotorCycleAccessories): Type "S" standard, "F" free, "O" optional.
    /// </summary>
    public class MotorCycleAccessory
    {
        public long ID { get; set; }
        public long UIDVehicle { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// One image slot of a motorcycle (table MotorCycleImageLinks); its size versions are MotorCycleImage rows.
    /// </summary>
    public class MotorCycleImageLink
    {
        public long ID { get; set; }
        public long UIDVehicle { get; set; }
        public int ImageOrder { get; set; }
    }

    /// <summary>
    /// One size version of a motorcycle image (table MotorCycleImages).
    /// </summary>
    public class MotorCycleImage
    {
        [Key]
        public Guid IDImage { get; set; }
        public long IDImageLink { get; set; }
        [ForeignKey(nameof(IDImageLink))]
        public MotorCycleImageLink ImageLink { get; set; }
        public int ImageSizeVersion { get; set; }
        public string MimeType { get; set; }
        public DateTime LastUpdate { get; set; }
        public byte[] ImageData { get; set; }

        public int ImageOrder => ImageLink.ImageOrder;
    }

    /// <summary>
    /// The sitemap of a dealer: its URLs.
    /// </summary>
    public class SitemapModel
    {
        public int DealerID { get; set; }
        public List<SitemapUrl> Urls { get; set; }
    }

    /// <summary>
    /// One URL of a dealer's sitemap (table SitemapUrls).
    /// </summary>
    public class SitemapUrl
    {
        public long ID { get; set; }
        public int DealerID { get; set; }
        public string Loc { get; set; }
        public DateTime LastMod { get; set; }
    }
}
