using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.DataDbContexts
{
    /// <summary>
    /// The car images: table VehicleImages, one row per image and size version.
    /// </summary>
    public class ImagesDbContext : DbContext
    {
        public ImagesDbContext(DbContextOptions<ImagesDbContext> options) : base(options)
        {
        }

        public DbSet<VehicleImageRecord> VehicleImages { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VehicleImageRecord>().ToTable("VehicleImages").HasKey(i => i.IDImage);
            modelBuilder.Entity<VehicleImageRecord>().HasIndex(i => new { i.IDVehicle, i.ImageOrder, i.ImageSizeVersion }).IsUnique();
        }
    }

    /// <summary>
    /// Creates the images context on the data layer's connection (DataConnection), with its table.
    /// </summary>
    public class ImagesDbContextFactory : IDesignTimeDbContextFactory<ImagesDbContext>
    {
        public ImagesDbContext CreateDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new ImagesDbContext(DataConnection.Options<ImagesDbContext>()));
        }
    }
}
