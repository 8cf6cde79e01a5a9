/*
 * Declares one read returning the ChiSiamoDto page content.
 */
using dratatro.umbraco.ModelsStandard.Chi_siamo;

namespace Zalrador.Core.Services.Pages
{
    public interface IMotorCyclePagesService
    {
        ChiSiamoDto GetChiSiamo();
    }
}
