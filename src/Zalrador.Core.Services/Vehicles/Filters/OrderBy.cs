/*
 * Declares two sort-option enums in which several names share each numeric value, so different
 * spellings of an option compare equal as the same ordering.
 */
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
        /// <summary>
        /// These aliases reuse the base members' values, so PriceAsc and PriceUp are both 0 and are
        /// the same enum value.
        /// </summary>
        PriceAsc = PriceUp,
        PriceDesc = PriceDown,
        KmAsc = KmUp,
        KmDesc = KmDown,
        Alfabetic = ModelUp,
        AlfabeticDesc = ModelDown,
        LastUpdateAsc = LastUpdateUp,
        LastUpdateDesc = LastUpdateDown,
        BrandModelAsc = ModelUp,
        BrandModelDesc = ModelDown,
        Latest = LastUpdateUp,
        LatestDesc = LastUpdateDown,
        /// <summary>
        /// The lowercase names carry the same values as well; for example, kmdown equals KmDown,
        /// which is 3.
        /// </summary>
        priceup = PriceUp,
        pricedown = PriceDown,
        kmup = KmUp,
        kmdown = KmDown,
        modelup = ModelUp,
        modeldown = ModelDown,
        lastupdateup = LastUpdateUp,
        lastupdatedown = LastUpdateDown
    }

    public enum OrderExtendedType
    {
        nothing = 0,
        all = 1,
        imageFirst = 2,
        priceFirst = 3,
        /// <summary>
        /// These four names alias the values 0 to 3 above, so NoExtend equals nothing.
        /// </summary>
        NoExtend = nothing,
        DoNotHavePriceMapIsFirstWithImage = all,
        ImageIsFirst = imageFirst,
        PriceMapIsFirst = priceFirst
    }
}
