/*
 * Declares reads of external site content: the SiteExt company, GammaDto models and Modello
 * detail, editorial pages listed or found by URL name, financing promotions, and dealer locations.
 * SetDistance takes a MotorCycle stock list with filters and an order key, and returns a list.
 */
using Zalrador.Core.Data.Models;
using Zalrador.Core.Services.Vehicles;
using System.Collections.Generic;
using dratatro.umbraco.ModelsStandard.ExternalSite;
using dratatro.umbraco.ModelsStandard.Gamma;
using dratatro.umbraco.ModelsStandard.Promozioni;

namespace Zalrador.Core.Services.Tristar
{
    public interface ITristarService
    {
        SiteExt GetCompany();
        GammaDto GetModels();
        List<PaginaEditorialeDto> GetPages();
        PaginaEditorialeDto GetEditorialPage(string urlName);
        Modello GetVehicleModelDetail(int modelNodeId);
        List<PromozioneFinanziamentoDto> GetPromos();
        List<DealersLocations> GetDealers();
        IList<MotorCycle> SetDistance(List<MotorCycle> stock, FiltersDTO filter, string orderby);

    }
}
