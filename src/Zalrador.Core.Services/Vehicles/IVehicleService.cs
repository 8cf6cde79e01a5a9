using Zalrador.Core.Data.Models;
using Zalrador.Core.Services.Financial;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Zalrador.Core.Services.Vehicles
{
    public interface IVehicleService
    {
        /// <summary>
        /// Ritorna tutti i veicoli presenti nello stock, non considerando il brand/concessionario
        /// </summary>
        /// <returns></returns>
        List<Vehicle> GetAllVehicles(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false);

        /// <summary>
        /// Ritorna la lista di veicoli in Scarsità se presenti, con la relativa percentuale di scarsità
        /// </summary>
        /// <param name="stock"></param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        List<Vehicle> ApplyScarcity(List<Vehicle> stock, string orderby = "priceup");

        /// <summary>
        /// Lista dei veicoli dati gli id
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        List<Vehicle> GetFavourites(int[] ids, string orderBy = null, bool filterStockWithDealerPolicies = false);

        /// <summary>
        /// Ritorna un numero N di veicoli che le caratteristiche sono sorteggiati a caso
        /// </summary>
        /// <param name="quantity"></param>
        /// <param name="filterStockWithDealerPolicies"></param>
        /// <returns></returns>
        List<Vehicle> GetRandomVehicles(int quantity = 8, bool filterStockWithDealerPolicies = false);

        /// <summary>
        /// Ritorna la lista di vetture simili dato lo UID di un veicolo
        /// </summary>
        /// <param name="sameVehicleUID"></param>
        /// <param name="max"></param>
        /// <param name="onlyMacroUsageCode"></param>
        /// <param name="sameBodyCode"></param>
        /// <param name="sameBodyNearPrice"></param>
        /// <param name="sameBodyAndFuel"></param>
        /// <param name="sameBodyAndTransmission"></param>
        /// <param name="SameBody"></param>
        /// <param name="onlyNearPrive"></param>
        /// <param name="randomVehicle"></param>
        /// <param name="onlyWithPhoto"></param>
        /// <returns></returns>
        List<Vehicle> GetSameVehicles(long sameVehicleUID, int max, string onlyMacroUsageCode = "",
            bool sameBodyCode = false, bool sameBodyNearPrice = true, bool sameBodyAndFuel = false, bool sameBodyAndTransmission = false, bool SameBody = false, bool onlyNearPrive = false, bool randomVehicle = false, bool onlyWithPhoto = false, bool onlyMotorCycles = false, bool applyScarcicty = false, bool filterStockWithDealerPolicies = false);

        /// <summary>
        /// Ritorna la lista di veicoli di esempio filtrando con gli filtri
        /// </summary>
        /// <param name="quantity"></param>
        /// <param name="macroUsageCode"></param>
        /// <param name="iscommercial"></param>
        /// <param name="mixVehicle"></param>
        /// <param name="ispromo"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        List<Vehicle> GetSampleVehicles(int quantity = 8, string macroUsageCode = "usata", bool iscommercial = false, bool mixVehicle = false, bool ispromo = false,
            OrderBy orderBy = OrderBy.LastUpdateDown, bool onlyMotorCycles = false, bool applyScarcicty = false, bool filterStockWithDealerPolicies = false);

        /// <summary>
        /// Ritorna la lista di veicoli filtrando con gli filtri
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        List<Vehicle> GetStockFilteredDTO(FiltersDTO filter, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, List<PresetParameters> financialParams = null, bool includeAccessories = false, bool onlyMotorCycles = false, bool applyScarcicty = false, OrderExtendedType orderExtended = OrderExtendedType.nothing);

        /// <summary>
        /// Ritorna il summary dato una qualsiasi lista, utile con i risultati dello stock
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        StockSummaryDTO GetStockSummary(List<Vehicle> stock, FiltersDTO filters = null, bool slider = false, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, List<PresetParameters> financialParams = null, bool onlyMotorCycles = false, bool applyScarcicty = false);

        /// <summary>
        /// Ritorna un veicolo dato un UID
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        Vehicle GetVehicle(long uid, bool filterStockWithDealerPolicies = false, bool isMotorCycle = false);

        /// <summary>
        /// Ritorna il veicolo GIÀ VENDUTO
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        Vehicle GetVehicleSold(long uid);

        /// <summary>
        /// Converte in stringa tutti con i parametri con questo formato: Parametro Valore           
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        string FiltersParametersToString(FiltersDTO filters, bool onlyForH1Tags = false);

        /// <summary>
        /// Ritorna il dizionario degli attuali parametri di Filtraggio
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        Dictionary<FilterKeys, string> FiltersParametersToDictionary(FiltersDTO filters);

        /// <summary>
        /// Prende in input gli attuali parametri in querystring e genera la stringa corrispondente
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        string QueryStringParametersToString(NameValueCollection query, string onlyForKey = "");

        /// <summary>
        /// Ritorna la distanza dato 2 punti di lat/long
        /// </summary>
        /// <param name="lat1"></param>
        /// <param name="lon1"></param>
        /// <param name="lat2"></param>
        /// <param name="lon2"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        double GeometryDistance(double lat1, double lon1, double lat2, double lon2, char unit);

        /// <summary>
        /// Ritorna la mappa con le info degli url delle macchine in stock divisi per marche
        /// </summary>
        /// <param name="includeNewVehicles"></param>
        /// <param name="includeAllAccessories"></param>
        /// <param name="filterStockWithDealerPolicies"></param>
        /// <returns></returns>
        Dictionary<string, MapPathInfo> GetPathSegmentsMap(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false);

        /// <summary>
        /// Prende dalla fonte commerciale, i veicoli in promozione e li mischia con dei veicoli normali se non ve ne sono abbastanza
        /// </summary>
        /// <returns></returns>
        List<Vehicle> GetVehiclesOnPromotion(int take = 8, string macroUsageCode = "usata", bool iscommercial = false,
            OrderBy orderBy = OrderBy.LastUpdateDown, bool onlyMotorCycles = false, bool applyScarcicty = false, bool filterStockWithDealerPolicies = false, string priorityOnBrand = "", bool tryToFillSequence = false);

        bool ClearVehiclesCache(bool clearOnlyStock = false);

        string GetBodyStyle(Vehicle v);
    }
}
