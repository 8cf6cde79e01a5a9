/*
 * Names a vehicle property value with its code and count.
 */
namespace Zalrador.Core.Services.Vehicles
{
    public class VehiclePropertySummaryDTO
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public int Count { get; set; }
    }
}
