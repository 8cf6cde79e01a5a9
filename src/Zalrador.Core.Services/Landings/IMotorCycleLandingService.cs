/*
 * Declares the LandingDto list and a lookup of a single landing by its URL name.
 */
using dratatro.umbraco.ModelsStandard.Landing;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Landings
{
    public interface IMotorCycleLandingService
    {
        LandingDto GetLandingByUrlName(string urlName);
        List<LandingDto> GetLandings();
    }
}
