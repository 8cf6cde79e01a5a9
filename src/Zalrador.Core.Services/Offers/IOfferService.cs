/*
 * Declares offer reads: offers grouped as PromoCategoriaDto, featured OfferDto lists capped by
 * maxtake (10 by default), single offers by id, and the category list. Each read is split between
 * general and dealer.
 */
using lanbevan.umbraco.ModelsStandard;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Offers
{
    public interface IOfferService
    {
        PromoCategoriaDto GetOffers();
        PromoCategoriaDto GetOffersDealer();
        IList<OfferDto> GetFeaturedOffers(int maxtake = 10);
        IList<OfferDto> GetFeaturedDealerOffers(int maxtake = 10);
        PromoCategoriaDto GetOffersByCategory(string category);
        PromoCategoriaDto GetOffersDealerByCategory(string category);
        IList<categoriaDto> GetOffersCategories();
        OfferDto GetOffer(int id);
        OfferDto GetOfferDealer(int id);

        bool IsCategoryNameValid(string categoryName);
        bool IsPromoNameValid(string promoName);
        /// <summary>
        /// The ButMustRedirect checks are kept apart from the plain validity checks, for names that
        /// are accepted but need a redirect.
        /// </summary>
        bool IsPromoNameValidButMustRedirect(string promoName);
        bool IsPromoNameDealerValid(string promoName);
        bool IsPromoNameDealerValidButMustRedirect(string promoName);
    }
}
