/*
 * Assembles a TriumphLeadIntegrationService on each CreateService call. A new database context is
 * wrapped in a FormLeadsTriumphProvider, and the service receives that provider, the stored email
 * options snapshot and a logger from the injected factory.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Providers;

namespace Zalrador.Core.Services.TriumphLeads
{
    public class TriumphLeadIntegrationServiceFactory : ITriumphLeadIntegrationServiceFactory
    {
        private ILoggerFactory _loggerFactory;
        private IOptionsSnapshot<EmailOptions> _opts;
        public TriumphLeadIntegrationServiceFactory(ILoggerFactory loggerFactory, IOptionsSnapshot<EmailOptions> opts)
        {
            _loggerFactory = loggerFactory;
            _opts = opts;
        }
        public TriumphLeadIntegrationService CreateService(bool withLocalContext = false)
        {
            // Each call builds its own context, and the flag only decides whether the args array
            // is {"localContext"} or null.
            var dbContext = new FormLeadsTriumphDbContextFactory().CreateDbContext(withLocalContext? new[] {"localContext"} : null);
            var dataProvider = new FormLeadsTriumphProvider(dbContext);
            var service = new TriumphLeadIntegrationService(_opts, dataProvider, _loggerFactory.CreateLogger<TriumphLeadIntegrationService>());
            return service;
        }
    }
}
