/*
 * Contract for queuing a FormLead and sending undelivered leads, with take defaulting to 50 and
 * simulate off.
 */
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.FordCRM
{
    public interface IFormLeadIntegrationService
    {
        public void QueueLeadInfo(FormLead lead);
        public void SendUndeliveredLeadsToCRM(int take = 50, bool simulate = false);

    }

}
