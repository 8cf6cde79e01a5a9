using System.Collections.Generic;
namespace Zalrador.Core.Services.Vehicles
{
    public class StockSummaryDTO
    {
        public IList<VehiclePropertySummaryDTO> BrandsSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> ModelsSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> BodyStylesSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> FuelsSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> TransmissionsSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> YearsSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> YearsRangeSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> MaxPriceSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> MaxKmSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> LocationsSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> ModelYearSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> ColoursSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> EmissionClassSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> BidsDataSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> RentDataSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> LicenseSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> WarrantySummary { get; set; }
        public IList<VehiclePropertySummaryDTO> ColourBaseSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> CertificationSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> UsageTypeCodeSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> UsageTypeSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> MaxRataSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> CarlineSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> StatusSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> VehicleTypeSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> TractionSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> ClaimableVATSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> LESAPhotosSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> LESAVideosSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> SeatsSummary { get; set; }
        public IList<VehiclePropertySummaryDTO> CampoLiberoSummary { get; set; }

        public int AllstockCount { get; set; }
        public int AllstockNewCount { get; set; }
        public int AllstockUsedCount { get; set; }
        public int AllstockKm0Count { get; set; }
        public int AllStockBusinessCarCount { get; set; }
        public int AllStockVehiclesNewCount { get; set; }
        public int AllStockVicNewCount { get; set; }
        public int AllVicCount { get; set; }
        public int AllFordApprovedCount { get; set; }
        public int AllFordApprovedUsedCount { get; set; }
        public int AllFordApprovedKm0Count { get; set; }
        public int AllStockVehiclesCount { get; set; }
        public int AllStockMotorCyclesCount { get; set; }
        public int FilteredstockCount { get; set; }
        public int FilteredBusinessCarCount { get; set; }
        public int FordApprovedCount { get; set; }
        public int IsPromoCount { get; set; }

        public bool IsAllStockTypeSelected { get; set; }
        public bool IsNewTypeSelected { get; set; }
        public bool IsUsedTypeSelected { get; set; }
        public bool IsKm0Selected { get; set; }
        public bool IsPromoSelected { get; set; }
        public bool IsFordAppovedSelected { get; set; }
        public bool IsBusinessSelected { get; set; }
        public bool IsRaceCarSelected { get; set; }
        public bool IsEcoSelected { get; set; }
        public bool IsMotorCyclesSelected { get; set; }
        public bool IsVicSelected { get; set; }
        public bool IsOnlyWithPhotoSelected { get; set; }
        public bool IsContoVenditaSelected { get; set; }
        public bool IsLESAPhotosSelected { get; set; }
        public bool IsLESAVideosSelected { get; set; }

        public string LastSelectedBodyStyle { get; set; }
        public string LastSelectedBrand { get; set; }
        public string LastSelectedModel { get; set; }
        public string LastSelectedFuel { get; set; }
        public string LastSelectedTransmission { get; set; }
        public string LastSelectedMinYear { get; set; }
        public string LastSelectedMaxKm { get; set; }
        public double? LastSelectedMaxPrice { get; set; }
        public string LastSelectedOrderBy { get; set; }
        public int? LastSelectedCertification { get; set; }
        public bool IsYoungDriversFitsSelected { get; set; }
        public string LastSelectedAdvancedPayment { get; set; }
        public double? LastSelectedRata { get; set; }
        public string LastSelectedEmissionClass { get; set; }
        public string LastSelectedBidsData { get; set; }
        public string LastSelectedRentData { get; set; }
        public string LastSelectedLicense { get; set; }
        public int? LastSelectedWarrantyCode { get; set; }
        public string LastSelectedColourBase { get; set; }
        public string LastSelectedUsageTypeCode { get; set; }
        public string LastSelectedUsageType { get; set; }
        public int? LastSelectedDoors { get; set; }
        public int? LastSelectedSeats { get; set; }
        public string LastSelectedCarline { get; set; }
        public int? LastSelectedStatusCode { get; set; }
        public List<int> LastSelectedStatusCodeList { get; set; }
        public List<int> LastSelectedVehicleTypes { get; set; }
        public int? LastSelectedClaimableVAT { get; set; }
        public string LastSelectedTraction { get; set; }
        public string LastSelectedPromoLabel { get; set; }
        public string LastSelectedLocation { get; set; }
        public string LastSelectedModelYear { get; set; }
        public double? LastSelectedMinYearRange { get; set; }
        public double? LastSelectedMaxYearRange { get; set; }
        public string LastSelectedCampoLibero { get; set; }
    }
}
