namespace Zalrador.Core.Services.FordCRM
{
    public class LeadIntegrationServiceOptions
    {
        public bool AllowQueueLeads { get; set; }
        public bool AllowUnQueueLeads { get; set; }
    }
}
