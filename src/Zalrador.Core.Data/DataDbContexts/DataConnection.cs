using System;
using Microsoft.EntityFrameworkCore;

namespace Zalrador.Core.Data.DataDbContexts
{
    /// <summary>
    /// The one setting of the data layer: the SQLite connection string that every DbContext factory uses,
    /// read from the environment variable ZALRADOR_DB (default: the file zalrador.db in the working folder).
    /// </summary>
    public static class DataConnection
    {
        public const string SETTING = "ZALRADOR_DB";

        public static string ConnectionString => Environment.GetEnvironmentVariable(SETTING) ?? "Data Source=zalrador.db";

        public static DbContextOptions<T> Options<T>() where T : DbContext
        {
            return new DbContextOptionsBuilder<T>().UseSqlite(ConnectionString).Options;
        }

        /// <summary>
        /// Creates the tables of a context's model that the database does not hold yet
        /// (several contexts share one database, so EnsureCreated alone would stop at the first).
        /// </summary>
        public static T EnsureSchema<T>(T context) where T : DbContext
        {
            string script = context.Database.GenerateCreateScript()
                .Replace("CREATE TABLE ", "CREATE TABLE IF NOT EXISTS ")
                .Replace("CREATE INDEX ", "CREATE INDEX IF NOT EXISTS ")
                .Replace("CREATE UNIQUE INDEX ", "CREATE UNIQUE INDEX IF NOT EXISTS ");
            context.Database.ExecuteSqlRaw(script);
            return context;
        }
    }
}
