/*
 * Fetches the sitemap for the tenant supplied at construction by passing that tenant's ID, parsed
 * as an integer, to the injected sitemaps provider.
 */
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Services.MultiTenancy;
using Microsoft.Extensions.Logging;
using System;

namespace Zalrador.Core.Services.Sitemaps
{
    public class SitemapsService : ISitemapsService
    {
        private ILogger<SitemapsService> _logger;
        private Tenant _tenant;
        private ISitemapsProvider _dataProvider;

        public SitemapsService(ISitemapsProvider dataProvider, Tenant tenant, ILogger<SitemapsService> logger)
        {
            _tenant = tenant;
            _logger = logger;
            _dataProvider = dataProvider;
        }


        public SitemapModel GetSitemap()
        {
            // Int32.Parse turns an ID of "12" into 12, but throws when the ID is null or not a
            // valid integer.
            return _dataProvider.GetSitemap(Int32.Parse(_tenant.ID));
        }
    }
}
