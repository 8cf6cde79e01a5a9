/*
 * Pairs a promoDto offer with the categoriaDto it is grouped under.
 */
using lanbevan.umbraco.ModelsStandard;

namespace Zalrador.Core.Services.Offers
{
    public class OfferDto
    {
        public promoDto Offer { get; set; }
        public categoriaDto Category { get; set; }
    }
}
