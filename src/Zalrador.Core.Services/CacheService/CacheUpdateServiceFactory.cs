/*
 * Builds a CacheUpdateService by hand on each CreateService call, using a new database context
 * from CacheUpdateDbContextFactory, a provider over that context, and a logger from the injected
 * factory.
 */
using Microsoft.Extensions.Logging;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Providers;

namespace Zalrador.Core.Services.CacheService
{
    public class CacheUpdateServiceFactory : ICacheUpdateServiceFactory
    {
        private ILoggerFactory _loggerFactory;

        public CacheUpdateServiceFactory(ILoggerFactory loggerFactory)
        {
            this._loggerFactory = loggerFactory;
        }

        public CacheUpdateService CreateService()
        {
            // CreateDbContext receives null as its argument.
            CacheUpdateProvider provider = new CacheUpdateProvider(new CacheUpdateDbContextFactory().CreateDbContext(null));
            return new CacheUpdateService(provider, _loggerFactory.CreateLogger<CacheUpdateService>());
        }
    }
}
