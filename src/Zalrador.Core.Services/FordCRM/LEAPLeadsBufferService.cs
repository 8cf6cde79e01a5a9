/*
 * Keeps a persistent buffer of lead send results in a local SQLite file, keyed by lead ID. Each
 * member opens its own short-lived LEAPLeadsSqLiteBufferDbContext and calls EnsureCreated so the
 * database and LEAPLeads table exist on first use. Every member swallows exceptions, so a failure
 * shows only as an empty or partial dictionary or a false return. Results are stored as int in
 * LEAPLeadEntity and cast back to LEAPAPISendResultType when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Zalrador.Core.Services.FordCRM
{
    public class LEAPLeadsSqLiteBufferService : ILeadsBufferService<LEAPAPISendResult>
    {
        /// <summary>
        /// Reads the whole table on every access into a new dictionary, so edits to the returned
        /// dictionary never reach the database.
        /// </summary>
        public Dictionary<int, LEAPAPISendResult> Buffer
        {
            get
            {
                var newBuffered = new Dictionary<int, LEAPAPISendResult>();

                try
                {
                    using (var dbContext = new LEAPLeadsSqLiteBufferDbContext())
                    {
                        dbContext.Database.EnsureCreated();

                        // Waits synchronously on the async query through Result.
                        var bufferedLeads = dbContext.LEAPLeads.ToListAsync().Result;

                        foreach (var bufferedLead in bufferedLeads)
                        {
                            newBuffered.Add(bufferedLead.ID, new LEAPAPISendResult() { Result = (LEAPAPISendResultType)bufferedLead.Result, ErrorMsg = bufferedLead.ErrorMsg });
                        }
                    }
                }
                catch { }

                // If an exception occurs partway, the entries added before it are still returned.
                return newBuffered;
            }
        }
         

        /// <summary>
        /// Each pair is stored on its own, so a failure on one does not stop the rest; the per-lead
        /// results are discarded.
        /// </summary>
        public void AddLeadsToBuffer(Dictionary<int, LEAPAPISendResult> pairs)
        {
            foreach (KeyValuePair<int, LEAPAPISendResult> keyValuePair in pairs)
                AddLeadToBuffer(keyValuePair.Key, keyValuePair.Value);
        }

        public bool AddLeadToBuffer(int leadID, LEAPAPISendResult lead)
        {
            var added = false;

            try
            {

                using (var dbContext = new LEAPLeadsSqLiteBufferDbContext())
                {
                    dbContext.Database.EnsureCreated();

                    var item2Add = dbContext.LEAPLeads.Find(leadID);

                    // An existing row is left unchanged, so the first stored result for an ID
                    // wins: adding ID 5 twice keeps the first ErrorMsg.
                    if (item2Add == null)
                    {
                        dbContext.LEAPLeads.Add(new LEAPLeadEntity() { ID = leadID, Result = (int)lead.Result, ErrorMsg = lead.ErrorMsg });
                        dbContext.SaveChanges();
                    }

                    // True whether the row was inserted or already present; false only when an
                    // exception occurred.
                    added = true;
                }
            }
            catch { }

            return added;
        }

        public bool IsLeadInBuffer(int leadID)
        {
            var isBuffered = false;

            try
            {
                using (var dbContext = new LEAPLeadsSqLiteBufferDbContext())
                {
                    dbContext.Database.EnsureCreated();

                    isBuffered = dbContext.LEAPLeads.Find(leadID) != null;
                }
            }
            catch { }

            return isBuffered;
        }

        /// <summary>
        /// Returns true only when a row existed and the delete was saved; an unknown ID gives
        /// false.
        /// </summary>
        public bool RemoveLeadToBuffer(int leadID)
        {
            var removed = false;

            try
            {
                using (var dbContext = new LEAPLeadsSqLiteBufferDbContext())
                {
                    dbContext.Database.EnsureCreated();

                    var item2Remove = dbContext.LEAPLeads.Find(leadID);

                    if (item2Remove != null)
                    {
                        dbContext.LEAPLeads.Remove(item2Remove);
                        dbContext.SaveChanges();

                        removed = true;
                    }
                }
            }
            catch { }

            return removed;
        }
    }

    public class LEAPLeadEntity
    {
        public int ID { get; set; }
        public int Result { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class LEAPLeadsSqLiteBufferDbContext : DbContext
    {
        public DbSet<LEAPLeadEntity> LEAPLeads { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The relative DataSource places the database file relative to the process's current
            // working directory.
            optionsBuilder.UseSqlite($"DataSource=LEAPLeadsBuffer.db;", options => options.MigrationsAssembly(System.Reflection.Assembly.GetExecutingAssembly().FullName));

            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LEAPLeadEntity>().ToTable("LEAPLeads");

            // ID is the primary key that Find looks rows up by.
            modelBuilder.Entity<LEAPLeadEntity>(entity => { entity.HasKey(e => e.ID); });

            base.OnModelCreating(modelBuilder);
        }
    }
}
