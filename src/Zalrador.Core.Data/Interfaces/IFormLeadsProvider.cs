/*
 * Contract for the form-lead queue: it inserts leads, reads leads that are processing or
 * undelivered in batches of size take, and records each delivery outcome with its date. The two
 * UpdateLeadDelivery overloads differ only by an int leapResult, which matches
 * FormLead.LEAPResult.
 */
using System;
using System.Collections.Generic;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Interfaces
{
    public interface IFormLeadsProvider
    {
        void InsertLead(FormLead lead);
        string GetOriginalConnectionString();
        IEnumerable<FormLead> GetProcessingLeadsOlderThan(int minutes, int take);
        IList<FormLead> GetUndeliveredLeads(int take);
        void UpdateLeadDelivery(int id, FormLeadDeliveryStatus status, string error, DateTime date);
        void UpdateLeadDelivery(int id, FormLeadDeliveryStatus status, string error, int leapResult, DateTime date);
    }
}
