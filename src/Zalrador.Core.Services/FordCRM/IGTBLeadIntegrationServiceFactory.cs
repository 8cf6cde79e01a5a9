/*
 * Contract for creating an ELVEDORLeadIntegrationService, optionally with a local context.
 */
namespace Zalrador.Core.Services.FordCRM
{
    public interface IGTBLeadIntegrationServiceFactory
    {
        ELVEDORLeadIntegrationService CreateService(bool withLocalContext = false);
    }
}
