/*
 * Defines two contexts over the same FormLead entity, mapped to the tables FormLeads and
 * FormLeadsTriumph, with a factory for each. Each factory builds its options from DataConnection,
 * so both tables live in one SQLite database. Each passes its context through EnsureSchema before
 * returning it, so its table exists on first use. Neither factory reads args.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.DataDbContexts
{
    public class FormLeadsDbContext : DbContext
    {
        public FormLeadsDbContext(DbContextOptions<FormLeadsDbContext> options) : base(options)
        {
        }

        public DbSet<FormLead> FormLeads { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<FormLead>().ToTable("FormLeads");
        }
    }

    public class FormLeadsTriumphDbContext : DbContext
    {
        public FormLeadsTriumphDbContext(DbContextOptions<FormLeadsTriumphDbContext> options) : base(options)
        {
        }

        public DbSet<FormLead> FormLeads { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Only this table name sets the two contexts apart. Without it, the DbSet name would
            // map both to FormLeads.
            modelBuilder.Entity<FormLead>().ToTable("FormLeadsTriumph");
        }
    }

    /// <summary>
    /// args: null or ["localContext"] (as the lead factories pass); both use DataConnection.ConnectionString.
    /// </summary>
    public class FormLeadsDbContextFactory : IDesignTimeDbContextFactory<FormLeadsDbContext>
    {
        public FormLeadsDbContext CreateDbContext(string[] args)
        {
            // EnsureSchema runs a create script rewritten with IF NOT EXISTS, so calling it on
            // every creation leaves tables that already exist as they are.
            return DataConnection.EnsureSchema(new FormLeadsDbContext(DataConnection.Options<FormLeadsDbContext>()));
        }
    }

    public class FormLeadsTriumphDbContextFactory : IDesignTimeDbContextFactory<FormLeadsTriumphDbContext>
    {
        public FormLeadsTriumphDbContext CreateDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new FormLeadsTriumphDbContext(DataConnection.Options<FormLeadsTriumphDbContext>()));
        }
    }
}
