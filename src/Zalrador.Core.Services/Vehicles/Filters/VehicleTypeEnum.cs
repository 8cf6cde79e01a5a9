/*
 * Lists vehicle categories; the last five names are aliases that share values with earlier
 * members.
 */
namespace Zalrador.Core.Services.Vehicles
{
    public enum VehicleTypeEnum
    {
        Auto,
        Camion,
        Fuoristrada,
        VeicoloCommerciale,
        Moto,
        EBike,
        /// <summary>
        /// Aliases compare equal to their targets, so Automobile == Auto is true, and both have
        /// value 0.
        /// </summary>
        Automobile = Auto,
        Commercial = Camion,
        Truck = Fuoristrada,
        Trailer = VeicoloCommerciale,
        Motorcycle = Moto
    }
}
