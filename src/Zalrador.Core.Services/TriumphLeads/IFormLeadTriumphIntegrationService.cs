/*
 * Declares queuing a FormLead and sending undelivered leads, up to take at a time (50 by default),
 * with a simulate switch.
 */
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.TriumphLeads
{
    public interface IFormLeadTriumphIntegrationService
    {
        void QueueLeadInfo(FormLead lead);
        void SendUndeliveredLeads(int take = 50, bool simulate = false);
    }
}
