/*
 * Contract for creating a TriumphLeadIntegrationService; withLocalContext defaults to false, so
 * callers that omit it get the default creation.
 */
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Vehicles;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace Zalrador.Core.Services.TriumphLeads
{
    public interface ITriumphLeadIntegrationServiceFactory
    {
        TriumphLeadIntegrationService CreateService(bool withLocalContext = false);
    }
}
