using lanbevan.umbraco.ModelsStandard;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Banners
{
    /// <summary>
    /// Implemented per tenant; BannerService handles caching and euro filtering.
    /// </summary>
    public interface IBannerService
    {
        /// <summary>
        /// Ritorna la lista dei banner
        /// </summary>
        IList<bannerDto> GetBanners();
    }
}
