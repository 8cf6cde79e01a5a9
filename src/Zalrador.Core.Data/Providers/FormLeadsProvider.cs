/*
 * Stores form leads in a delivery queue and moves each lead through its delivery states.
 * InsertLead queues a lead as Undelivered. A delivery loop can take batches with
 * GetUndeliveredLeads, find leads left in Processing too long with GetProcessingLeadsOlderThan,
 * and record each outcome with UpdateLeadDelivery. Through its protected constructor, the subclass
 * runs the same logic on a second context and table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Providers
{
    /// <summary>
    /// The queue of the Ford form leads (table FormLeads).
    /// </summary>
    public class FormLeadsProvider : IFormLeadsProvider
    {
        private readonly DbContext _context;
        private readonly DbSet<FormLead> _leads;

        public FormLeadsProvider(FormLeadsDbContext context) : this(context, context.FormLeads)
        {
        }

        /// <summary>
        /// Lets a subclass pass a different context and lead set; every query below uses only these
        /// two fields.
        /// </summary>
        protected FormLeadsProvider(DbContext context, DbSet<FormLead> leads)
        {
            _context = context;
            _leads = leads;
        }

        public void InsertLead(FormLead lead)
        {
            // Any status set by the caller is overwritten, so every new lead starts out
            // undelivered.
            lead.DeliveryStatus = FormLeadDeliveryStatus.Undelivered;
            _leads.Add(lead);
            _context.SaveChanges();
        }

        public string GetOriginalConnectionString()
        {
            return _context.Database.GetConnectionString();
        }

        public IEnumerable<FormLead> GetProcessingLeadsOlderThan(int minutes, int take)
        {
            // Uses local time, so DeliveryDate must be written in local time for the comparison to
            // hold; with minutes 30 at 10:00, only leads stamped before 9:30 qualify.
            DateTime limit = DateTime.Now.AddMinutes(-minutes);
            return _leads.AsNoTracking()
                .Where(l => l.DeliveryStatus == FormLeadDeliveryStatus.Processing && l.DeliveryDate < limit)
                .OrderBy(l => l.ID).Take(take).ToList();
        }

        public IList<FormLead> GetUndeliveredLeads(int take)
        {
            return _leads.AsNoTracking()
                .Where(l => l.DeliveryStatus == FormLeadDeliveryStatus.Undelivered)
                .OrderBy(l => l.ID).Take(take).ToList();
        }

        public void UpdateLeadDelivery(int id, FormLeadDeliveryStatus status, string error, DateTime date)
        {
            UpdateLead(id, status, error, null, date);
        }

        public void UpdateLeadDelivery(int id, FormLeadDeliveryStatus status, string error, int leapResult, DateTime date)
        {
            UpdateLead(id, status, error, leapResult, date);
        }

        private void UpdateLead(int id, FormLeadDeliveryStatus status, string error, int? leapResult, DateTime date)
        {
            // Tracked query, so the changes below are saved; First throws when no lead has this
            // ID.
            var lead = _leads.First(l => l.ID == id);
            lead.DeliveryStatus = status;
            lead.DeliveryError = error;
            lead.DeliveryDate = date;
            // The overload without a result passes null, which keeps any LEAPResult already
            // stored.
            if (leapResult.HasValue)
            {
                lead.LEAPResult = leapResult;
            }
            _context.SaveChanges();
        }
    }

    /// <summary>
    /// The queue of the Triumph form leads (table FormLeadsTriumph).
    /// </summary>
    public class FormLeadsTriumphProvider : FormLeadsProvider
    {
        public FormLeadsTriumphProvider(FormLeadsTriumphDbContext context) : base(context, context.FormLeads)
        {
        }
    }
}
