using Microsoft.EntityFrameworkCore.Design;

namespace Zalrador.Core.Data.DataDbContexts
{
    /// <summary>
    /// Builds the cache-update context on the data layer's one setting (DataConnection), with its table created if missing.
    /// </summary>
    public class CacheUpdateDbContextFactory : IDesignTimeDbContextFactory<CacheUpdateDbContext>
    {
        public CacheUpdateDbContext CreateDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new CacheUpdateDbContext(DataConnection.Options<CacheUpdateDbContext>()));
        }
    }
}
