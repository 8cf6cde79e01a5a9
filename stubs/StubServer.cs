using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Stubs
{
    /// <summary>
    /// Stand-in support: a small web server on 127.0.0.1, with a port chosen at start, that the stand-ins of
    /// the outside servers (content API, CRM, LEAP, ratings, WellaVio) map their endpoints on.
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        private readonly WebApplication _app;

        public string BaseUrl { get; }

        public StubServer(Action<WebApplication> map, Action<IServiceCollection> services = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            services?.Invoke(builder.Services);
            _app = builder.Build();
            map(_app);
            _app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = _app.Urls.First().TrimEnd('/');
        }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }
    }
}
