using dratatro.umbraco.ModelsStandard.Banner;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Banners
{
    /// <summary>
    /// Returns banners as an IList, so callers can index the results directly.
    /// </summary>
    public interface IMotorCycleBannerService
    {
        /// <summary>
        /// Ritorna la lista dei banner
        /// </summary>
        IList<BannersDto> GetBanners();
    }
}
