/*
 * Declares promotion reads over Promozione and PromozioniDto: all offers, featured ones, one by
 * id, offers by category and the category names. Most of these have a dealer variant, and there
 * are name checks for both.
 */
using dratatro.umbraco.ModelsStandard.Promozioni;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Offers
{
    public interface IMotorCycleOfferService
    {
        /// <summary>
        /// maxtake caps how many featured offers come back; it is 10 when omitted.
        /// </summary>
        IList<Promozione> GetFeaturedDealerOffers(int maxtake = 10);
        IList<Promozione> GetFeaturedOffers(int maxtake = 10);
        Promozione GetOffer(int id);
        Promozione GetOfferDealer(int id);
        PromozioniDto GetOffers();
        IList<Promozione> GetOffersByCategory(string category);
        IList<string> GetOffersCategories();
        PromozioniDto GetOffersDealer();
        IList<Promozione> GetOffersDealerByCategory(string category);
        bool IsPromoNameDealerValid(string promoName);
        bool IsPromoNameValid(string promoName);
    }
}
