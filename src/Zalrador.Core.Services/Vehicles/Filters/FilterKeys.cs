/*
 * Filter identifiers 0 to 15, where each upper-case name aliases an Italian-named member's value,
 * apart from MIN_PRICE (15).
 */
namespace Zalrador.Core.Services.Vehicles
{
    public enum FilterKeys
    {
        ClasseVeicoli = 0,
        Tipologia = 1,
        Marca = 2,
        Modello = 3,
        Carrozzeria = 4,
        Alimentazione = 5,
        Trasmissione = 6,
        Anno = 7,
        Km = 8,
        Prezzo = 9,
        NeoPatentati = 10,
        FordApproved = 11,
        Dwa = 12,
        Psp = 13,
        Colore = 14,
        VEICHLE_TYPE = ClasseVeicoli,
        USED_NOT_USED = Tipologia,
        CATEGORIES = FordApproved,
        BRAND = Marca,
        MODEL = Modello,
        BODY_CATEGORY = Carrozzeria,
        OIL_TYPE = Alimentazione,
        TRANSMISSION = Trasmissione,
        MIN_YEAR = Anno,
        MAX_KM = Km,
        MAX_PRICE = Prezzo,
        /// <summary>
        /// Where two names share a value, ToString may return either name, so code should not
        /// depend on which one it gets.
        /// </summary>
        MIN_PRICE = 15,
        YOUNGDRIVERS = NeoPatentati,
        DAS_WELTAUTO = Dwa,
        PRIMA_SCELTA = Psp,
        COLOUR_FAMILY = Colore
    }
}
