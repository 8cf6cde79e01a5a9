using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Zalrador.Core.Services;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.FordCRM;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Utils;

namespace Zalrador.Example
{
    /// <summary>
    /// The library's start: builds the real services the way a site does (options, tenant, cache, providers),
    /// points them at the stand-ins of stubs/ and prints what each job returns.
    /// </summary>
    public static partial class Program
    {
        public static void Main()
        {
            var services = new ServiceCollection();
            services.AddMemoryCache();
            services.Configure<CacheServicesOptions>(o => o.CacheServerDurationInMinutes = 10);
            services.AddScoped<ICacheHandler, CacheHttpServices>();
            using var provider = services.BuildServiceProvider();
            using var scope = provider.CreateScope();
            var cache = scope.ServiceProvider.GetRequiredService<ICacheHandler>();

            var tenant = new Tenant { ID = "1001", IdFord = "12345", Name = "Autosalone Esempio" };
            Basics(cache, tenant);
            CarContent(cache);
            MotorCycleContent(cache);
            Cars(cache);
            MotorCycles(cache);
            Leads(cache);
            Others(cache);
        }

        // Each area of the library adds its part of the example in a file of its own.
        static partial void CarContent(ICacheHandler cache);
        static partial void MotorCycleContent(ICacheHandler cache);
        static partial void Cars(ICacheHandler cache);
        static partial void MotorCycles(ICacheHandler cache);
        static partial void Leads(ICacheHandler cache);
        static partial void Others(ICacheHandler cache);

        private static void Basics(ICacheHandler cache, Tenant tenant)
        {
            cache.Set("TENANT_" + tenant.ID, tenant.Name);
            Console.WriteLine($"cache get: {cache.Get<string>("TENANT_" + tenant.ID)}");
            Console.WriteLine($"phone: {PhoneUtils.PhoneNumberE164("333 123 4567", out bool isMobile)} (mobile: {isMobile})");
            Console.WriteLine($"url: {UrlUtility.RemoveQueryParameters("https://www.esempio.it/offerte?gclid=abc&page=2", "gclid")}");
            var buffer = new LeadsMemoryBufferService<string>();
            buffer.AddLeadToBuffer(7, "LEAP OK");
            Console.WriteLine($"lead buffer: {buffer.IsLeadInBuffer(7)} {buffer.Buffer[7]}");
        }
    }
}
