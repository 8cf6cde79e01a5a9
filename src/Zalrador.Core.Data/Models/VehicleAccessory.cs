namespace Zalrador.Core.Data.Models
{
    /// <summary>
    /// An accessory of a stock car (table VehicleAccessories): Type "L" (free) or "O" (optional).
    /// </summary>
    public class VehicleAccessory
    {
        public int ID { get; set; }
        public int IDVehicle { get; set; }
        public int IDDealer { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public double? Price { get; set; }
    }

    /// <summary>
    /// A standard accessory of a stock car (table VehicleAccessoriesStandard).
    /// </summary>
    public class VehicleAccessoryStandard
    {
        public int ID { get; set; }
        public int IDVehicle { get; set; }
        public int IDDealer { get; set; }
        public string Description { get; set; }
    }
}
