/*
 * Declares one call returning the site's SitemapModel.
 */
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.Sitemaps
{
    public interface ISitemapsService
    {
        SitemapModel GetSitemap();
    }
}
