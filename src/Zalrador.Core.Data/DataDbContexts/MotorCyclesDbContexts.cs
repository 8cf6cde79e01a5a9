/*
 * Four EF Core contexts cover motorcycle stock, motorcycle images, InfocarFamilies rows and
 * sitemap URLs, and each has a design-time factory. None overrides OnModelCreating, so EF Core
 * conventions build the model. Each table takes its DbSet's name. MotorCycle and MotorCycleImage
 * are keyed by their [Key] attributes, and the other entities by their ID property. Each factory
 * builds options with DataConnection.Options<T>(), ignores args, and returns the context as it
 * comes back from DataConnection.EnsureSchema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.DataDbContexts
{
    /// <summary>
    /// The motorcycle stock: motorcycles and their accessories.
    /// </summary>
    public class MotorCyclesDbContext : DbContext
    {
        public MotorCyclesDbContext(DbContextOptions<MotorCyclesDbContext> options) : base(options) { }

        public DbSet<MotorCycle> MotorCycles { get; set; }
        public DbSet<MotorCycleAccessory> MotorCycleAccessories { get; set; }
    }

    /// <summary>
    /// The motorcycle images: image slots of a bike and their size versions.
    /// </summary>
    public class MotorCycleImagesDbContext : DbContext
    {
        public MotorCycleImagesDbContext(DbContextOptions<MotorCycleImagesDbContext> options) : base(options) { }

        /// <summary>
        /// MotorCycleImage points to MotorCycleImageLink through the IDImageLink foreign key, so
        /// both sets sit in this one context. MotorCycleImage.ImageOrder reads through the
        /// ImageLink navigation, so that link must be loaded before the property is read.
        /// </summary>
        public DbSet<MotorCycleImageLink> MotorCycleImageLinks { get; set; }
        public DbSet<MotorCycleImage> MotorCycleImages { get; set; }
    }

    /// <summary>
    /// The Infocar vehicle data: model families.
    /// </summary>
    public class InfocarDbContext : DbContext
    {
        public InfocarDbContext(DbContextOptions<InfocarDbContext> options) : base(options) { }

        /// <summary>
        /// InfocarFamilies is declared in the Interfaces namespace, which is why this file imports
        /// that namespace alongside Models.
        /// </summary>
        public DbSet<InfocarFamilies> InfocarFamilies { get; set; }
    }

    /// <summary>
    /// The dealers' sitemaps: their URLs.
    /// </summary>
    public class SitemapsDbContext : DbContext
    {
        public SitemapsDbContext(DbContextOptions<SitemapsDbContext> options) : base(options) { }

        public DbSet<SitemapUrl> SitemapUrls { get; set; }
    }

    /// <summary>
    /// The EF Core tools find these factories at design time, and code may also call
    /// CreateDbContext directly. Each call builds a new context that the caller owns and must
    /// dispose.
    /// </summary>
    public class MotorCyclesDbContextFactory : IDesignTimeDbContextFactory<MotorCyclesDbContext>
    {
        public MotorCyclesDbContext CreateDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new MotorCyclesDbContext(DataConnection.Options<MotorCyclesDbContext>()));
        }
    }

    public class MotorCycleImagesDbContextFactory : IDesignTimeDbContextFactory<MotorCycleImagesDbContext>
    {
        public MotorCycleImagesDbContext CreateDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new MotorCycleImagesDbContext(DataConnection.Options<MotorCycleImagesDbContext>()));
        }
    }

    public class InfocarDbContextFactory : IDesignTimeDbContextFactory<InfocarDbContext>
    {
        public InfocarDbContext CreateDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new InfocarDbContext(DataConnection.Options<InfocarDbContext>()));
        }
    }

    public class SitemapsDbContextFactory : IDesignTimeDbContextFactory<SitemapsDbContext>
    {
        public SitemapsDbContext CreateDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new SitemapsDbContext(DataConnection.Options<SitemapsDbContext>()));
        }
    }
}
