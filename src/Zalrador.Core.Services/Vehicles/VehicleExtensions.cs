/*
 * Gives vehicles extension methods for an image URL and an image size text. Each call reads the
 * image and data provider options from the static service provider, which must be set beforehand.
 * It then builds a new image service over a fresh images database context.
 */
using Zalrador.Core.Data.Models;
using System;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Data.DataDbContexts;
using Microsoft.Extensions.Options;
using Zalrador.Core.Services.Images;

namespace Zalrador.Core.Services
{
    public static class VehicleExtensions
    {
        public static IServiceProvider Instance { get; set; }
        public static string VehicleUrlImage(this Vehicle vehicle, int order, ImageSizeVersions version)
        {
            var imageServiceOptions = (IOptions<ImageServiceOptions>)Instance.GetService(typeof(IOptions<ImageServiceOptions>));
            // Creates a new context for each call and leaves it to the provider.
            return new VehicleImageService(new VehiclesImagesProvider(
                (IOptions<DataProvidersOptions>)Instance.GetService(typeof(IOptions<DataProvidersOptions>)),
                new ImagesDbContextFactory().CreateDbContext(null)), imageServiceOptions).VehicleUrlImage(vehicle.UID, order, version);
        }
        public static string VehicleImageSizeAsString(this Vehicle vehicle, int order, ImageSizeVersions version)
        {
            var imageServiceOptions = (IOptions<ImageServiceOptions>)Instance.GetService(typeof(IOptions<ImageServiceOptions>));
            // The context is disposed when the block ends, after the size string has been
            // computed, so the query runs while it is still open.
            using (var context = new ImagesDbContextFactory().CreateDbContext(null))
            {
                return new VehicleImageService(new VehiclesImagesProvider(
                    (IOptions<DataProvidersOptions>)Instance.GetService(typeof(IOptions<DataProvidersOptions>)),
                    context), imageServiceOptions).VehicleImageSizeAsString(vehicle.UID, order, version);
            }
        }
    }
}
