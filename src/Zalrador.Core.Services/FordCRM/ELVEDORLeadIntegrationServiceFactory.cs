/*
 * Builds a new ELVEDORLeadIntegrationService on each call from a fresh leads DbContext wrapped in
 * a FormLeadsProvider and a typed logger. It also passes the buffer service and option snapshots
 * injected into the factory. Every service the factory creates shares that buffer service and
 * those snapshots, while each gets its own context.
 */
using Microsoft.Extensions.Logging;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Providers;
using Microsoft.Extensions.Options;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.FordCRM
{
    public class ELVEDORLeadIntegrationServiceFactory : IGTBLeadIntegrationServiceFactory
    {
        private ILoggerFactory _loggerFactory;
        private ILeadsBufferService<LEAPAPISendResult> _LEAPleadsBufferService;
        private IOptionsSnapshot<LeadIntegrationServiceOptions> _options;
        private IOptionsSnapshot<EmailOptions> _emailOptions;

        public ELVEDORLeadIntegrationServiceFactory(ILeadsBufferService<LEAPAPISendResult> LEAPleadsBufferService, ILoggerFactory loggerFactory, IOptionsSnapshot<LeadIntegrationServiceOptions> options, IOptionsSnapshot<EmailOptions> emailOptions)
        {
            this._loggerFactory = loggerFactory;
            this._LEAPleadsBufferService = LEAPleadsBufferService;
            this._options = options;
            this._emailOptions = emailOptions;
        }

        public ELVEDORLeadIntegrationService CreateService(bool withLocalContext = false)
        {
            // When withLocalContext is true the context factory gets the single argument
            // "localContext"; otherwise the argument array is null.
            var args = withLocalContext ? new string[] { "localContext" } : null;

            // A new context is made per created service and is handed to the provider rather than
            // disposed here.
            var providerLeads = new FormLeadsProvider(new FormLeadsDbContextFactory().CreateDbContext(args));

            var providerLogger = _loggerFactory.CreateLogger<ELVEDORLeadIntegrationService>();

            return new ELVEDORLeadIntegrationService(providerLeads, _LEAPleadsBufferService, providerLogger, _options, _emailOptions);
        }
    }
}
