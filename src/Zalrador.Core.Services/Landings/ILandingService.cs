/*
 * Declares the landingDto list and a lookup of a single landing by its URL name.
 */
using lanbevan.umbraco.ModelsStandard;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Landings
{
    public interface ILandingService
    {
        List<landingDto> GetLandings();
        landingDto GetLandingByUrlName(string urlName);
    }
}
