/*
 * Exposes CacheUpdate rows as the CacheUpdates set. With no OnModelCreating override, the table
 * name follows EF Core's convention, taken from that DbSet property.
 */
using Microsoft.EntityFrameworkCore;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.DataDbContexts
{
    public class CacheUpdateDbContext : DbContext
    {
        public CacheUpdateDbContext(DbContextOptions<CacheUpdateDbContext> options) : base(options)
        {
        }

        public DbSet<CacheUpdate> CacheUpdates { get; set; }
    }
}
