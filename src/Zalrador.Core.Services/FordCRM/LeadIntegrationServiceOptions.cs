/*
 * Holds lead integration settings: flags for queueing and unqueueing leads, endpoints with
 * defaults, and token request credentials; the factory passes snapshots to each service.
 */
namespace Zalrador.Core.Services.FordCRM
{
    public class LeadIntegrationServiceOptions
    {
        public bool AllowQueueLeads { get; set; }
        public bool AllowUnQueueLeads { get; set; }
        public string CrmEndpoint { get; set; } = "https://www.crm-service.example/WsCrm/Crm.asmx";
        public string LeapLeadUrl { get; set; } = "https://api.mss.ford.com/LeapAPIService/process-engine/rt/CreateLEAPLead";
        public string LeapTokenUrl { get; set; }
        public string LeapClientId { get; set; }
        public string LeapClientSecret { get; set; }
        public string LeapScope { get; set; }
    }
}
