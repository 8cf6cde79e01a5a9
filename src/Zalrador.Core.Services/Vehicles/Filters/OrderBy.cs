namespace Zalrador.Core.Services.Vehicles
{
    public enum OrderBy
    {
        PriceUp = 0,
        PriceDown = 1,
        KmUp = 2,
        KmDown = 3,
        ModelUp = 4,
        ModelDown = 5,
        LastUpdateUp = 6,
        LastUpdateDown = 7,
        priceup = 0,
        pricedown = 1,
        kmup = 2,
        kmdown = 3,
        modelup = 4,
        modeldown = 5,
        lastupdateup = 6,
        lastupdatedown = 7
    }

    public enum OrderExtendedType
    {
        nothing = 0,
        all = 1,
        imageFirst = 2,
        priceFirst = 3
    }
}
