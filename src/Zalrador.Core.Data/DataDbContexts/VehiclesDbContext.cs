/*
 * Maps the car entity to two tables through one shared routine, so the stock table Vehicles and
 * the sold table VehiclesSold get the same columns, key and indexes and differ only in name.
 * VehiclesDbContext also maps the two accessory tables, while VehiclesSoldDbContext maps only the
 * car. The factory builds either context from DataConnection options and passes it through
 * DataConnection.EnsureSchema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.DataDbContexts
{
    /// <summary>
    /// The car stock: tables Vehicles, VehicleAccessories, VehicleAccessoriesStandard.
    /// </summary>
    public class VehiclesDbContext : DbContext
    {
        public VehiclesDbContext(DbContextOptions<VehiclesDbContext> options) : base(options)
        {
        }

        public DbSet<Vehicle> Vehicles { get; set; }
        public DbSet<VehicleAccessory> VehicleAccessories { get; set; }
        public DbSet<VehicleAccessoryStandard> VehicleAccessoriesStandard { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            MapVehicle(modelBuilder.Entity<Vehicle>(), "Vehicles");
            // This is a non-unique composite index on (IDVehicle, IDDealer), the same pair that
            // IVehiclesProvider's accessory reads take as arguments.
            modelBuilder.Entity<VehicleAccessory>().ToTable("VehicleAccessories").HasIndex(a => new { a.IDVehicle, a.IDDealer });
            modelBuilder.Entity<VehicleAccessoryStandard>().ToTable("VehicleAccessoriesStandard").HasIndex(a => new { a.IDVehicle, a.IDDealer });
        }

        /// <summary>
        /// The columns of a car row; what the services compute at run time is not stored.
        /// </summary>
        internal static void MapVehicle(EntityTypeBuilder<Vehicle> entity, string table)
        {
            entity.ToTable(table);
            entity.HasKey(v => v.ID);
            // Turns off EF Core's convention of a database-generated int key, so every inserted
            // row must carry an ID set by the caller.
            entity.Property(v => v.ID).ValueGeneratedNever();
            // UID and IDDealer get plain non-unique indexes, so this mapping does not enforce that
            // UID is unique.
            entity.HasIndex(v => v.UID);
            entity.HasIndex(v => v.IDDealer);
            // BidsData and RentData are each stored as JSON text in one column, written and read
            // with Newtonsoft defaults. For example, a VehicleBidsData with one bid named "X" is
            // stored as {"Bids":[{"Name":"X"}]}.
            entity.Property(v => v.BidsData).HasConversion(
                d => JsonConvert.SerializeObject(d), s => JsonConvert.DeserializeObject<VehicleBidsData>(s));
            entity.Property(v => v.RentData).HasConversion(
                d => JsonConvert.SerializeObject(d), s => JsonConvert.DeserializeObject<VehicleRentData>(s));
            // These members exist on Vehicle but get no column, so a row loaded from the database
            // leaves them at their defaults until a service sets them. BodyStyle is among them
            // even though BodyStyleCode is stored.
            entity.Ignore(v => v.BodyStyle);
            entity.Ignore(v => v.ImagesDataSize);
            entity.Ignore(v => v.DistanceFromATarget);
            entity.Ignore(v => v.Scarcity);
            entity.Ignore(v => v.visible);
            entity.Ignore(v => v.TotalDiscount);
            entity.Ignore(v => v.HasDiscountOverride);
            entity.Ignore(v => v.HasFinancingOverride);
            entity.Ignore(v => v.HasWellaVioFinancing);
            entity.Ignore(v => v.DiscountDescription);
            entity.Ignore(v => v.FinancingDescription);
            entity.Ignore(v => v.StandardAccessories);
            entity.Ignore(v => v.FreeAccessories);
            entity.Ignore(v => v.OptionalAccessories);
            entity.Ignore(v => v.StandardAccessoriesEx);
            entity.Ignore(v => v.FreeAccessoriesEx);
            entity.Ignore(v => v.OptionalAccessoriesEx);
            entity.Ignore(v => v.Accessories);
            entity.Ignore(v => v.Optional);
        }
    }

    /// <summary>
    /// The sold cars: table VehiclesSold, with the columns of Vehicles.
    /// </summary>
    public class VehiclesSoldDbContext : DbContext
    {
        public VehiclesSoldDbContext(DbContextOptions<VehiclesSoldDbContext> options) : base(options)
        {
        }

        public DbSet<Vehicle> VehiclesSold { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This uses the same mapping as Vehicles, so any edit to MapVehicle changes both
            // tables.
            VehiclesDbContext.MapVehicle(modelBuilder.Entity<Vehicle>(), "VehiclesSold");
        }
    }

    /// <summary>
    /// Creates the stock contexts on the data layer's connection (DataConnection), with their tables.
    /// </summary>
    public class VehiclesDbContextFactory : IDesignTimeDbContextFactory<VehiclesDbContext>
    {
        public VehiclesDbContext CreateDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new VehiclesDbContext(DataConnection.Options<VehiclesDbContext>()));
        }

        /// <summary>
        /// This method is not part of IDesignTimeDbContextFactory, so the EF Core tools never call
        /// it and the sold context is created only by direct calls.
        /// </summary>
        public VehiclesSoldDbContext CreateSoldDbContext(string[] args)
        {
            return DataConnection.EnsureSchema(new VehiclesSoldDbContext(DataConnection.Options<VehiclesSoldDbContext>()));
        }
    }
}
