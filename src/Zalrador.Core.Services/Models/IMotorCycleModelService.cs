/*
 * Declares motorcycle model reads: the GammaDto range, Modello detail by node id, and a name
 * check. It also declares linked Promozione lists by node id or by node key Guid.
 */
using dratatro.umbraco.ModelsStandard.Gamma;
using dratatro.umbraco.ModelsStandard.Promozioni;
using System;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Models
{
    public interface IMotorCycleModelService
    {
        IList<Promozione> GetLinkedPromos(int modelNodeId);
        IList<Promozione> GetLinkedPromos(Guid modelNodeKey);
        GammaDto GetModels();
        Modello GetVehicleModelDetail(int modelNodeId);
        bool IsModelNameValid(string modelName);
    }
}
