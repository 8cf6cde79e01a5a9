/*
 * Builds image URLs for motorcycles by creating an image service, its provider and a new database
 * context on each call. The options come from the static service provider, which must be assigned
 * before any call or the lookups fail. The singleton class keeps one shared instance whose image
 * service is set through Create.
 */
using Microsoft.Extensions.Options;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.Images;
using System;

namespace Zalrador.Core.Services
{
    public sealed class MotorCycleExtensionsSingleton
    {
        private MotorCycleExtensionsSingleton() { }
        private static readonly MotorCycleExtensionsSingleton _instance = new MotorCycleExtensionsSingleton();
        public static readonly MotorCycleExtensionsSingleton Instance = _instance;
        private IMotorCycleImageService _vehicleImageService;
        /// <summary>
        /// Stores the given service on the shared instance and returns that same instance, so each
        /// call replaces the service for every holder.
        /// </summary>
        public MotorCycleExtensionsSingleton Create(IMotorCycleImageService vehicleImageService)
        {
            this._vehicleImageService = vehicleImageService;
            return Instance;
        }
        public IMotorCycleImageService VehicleImageService => _vehicleImageService;
    }
    public static class MotorCycleExtensions
    {
        /// <summary>
        /// Must be set before VehicleUrlImage is called; GetService is invoked on it directly.
        /// </summary>
        public static IServiceProvider Instance { get; set; }
        public static string VehicleUrlImage(this MotorCycle vehicle, int order, ImageSizeVersions version)
        {
            var imageServiceOptions = (IOptions<ImageServiceOptions>)Instance.GetService(typeof(IOptions<ImageServiceOptions>));
            
            // The motorcycle UID, order and size version are passed on to the new service, which
            // produces the URL.
            return new MotorCycleImageService(new MotorCyclesImagesProvider(
                (IOptions<DataProvidersOptions>)Instance.GetService(typeof(IOptions<DataProvidersOptions>)), 
                new MotorCycleImagesDbContextFactory().CreateDbContext(null)), imageServiceOptions).VehicleUrlImage(vehicle.UID, order, version);
        }
    }
}
