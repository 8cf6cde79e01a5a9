/*
 * Declares the result kinds of a LEAP send and the contract for mapping a FormLead to a LEAPLead
 * and sending it.
 */
using Newtonsoft.Json;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.FordCRM
{
    /// <summary>
    /// Numbering starts at 1, so a default value of 0 matches no named member.
    /// </summary>
    public enum LEAPAPISendResultType
    {
        OK = 1,
        Error = 2,
        InvalidAccessToken = 3,
        Disabled = 4, 
        TooManyRequest = 5
    }

    public interface ILEAPFormLeadIntegrationService
    {
        public LEAPAPISendResult SendLead(LEAPLead lead);
        public LEAPLead MapFormLeadToLeapLead(FormLead formLead);
    }
}
