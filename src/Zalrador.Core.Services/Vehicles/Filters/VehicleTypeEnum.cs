namespace Zalrador.Core.Services.Vehicles
{
    public enum VehicleTypeEnum
    {
        Auto,
        Camion,
        Fuoristrada,
        VeicoloCommerciale,
        Moto,
        EBike
    }
}
