// Stand-in for the cloud service, the home controller, the traffic server and the controllers' UDP
// discovery reply, started together on 127.0.0.1 over one store seeded from site.json.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace JalreNor.Site
{
    public class SiteSettings
    {
        public int WebPort { get; set; } = 5443;
        public int ControllerPort { get; set; } = 10023;
        public int TrafficServerPort { get; set; } = 3428;
        public int DiscoveryPort { get; set; } = 9778;
        public string SeedFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "site.json");
        public string CertificateFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "site.cert.pem");
        public string KeyFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "site.key.pem");
        public bool Log { get; set; }
    }

    public sealed class SiteHost : IAsyncDisposable
    {
        private WebApplication _web;

        private SiteHost(SiteSettings settings)
        {
            Settings = settings;
            Store = new SiteStore(settings.SeedFile);
        }

        public SiteSettings Settings { get; }

        public SiteStore Store { get; }

        public ControllerServer Controller { get; private set; }

        public TrafficServer TrafficServer { get; private set; }

        public Discovery Discovery { get; private set; }

        /// <summary>Ends when the web part is asked to stop (Ctrl+C or SIGTERM to the program).</summary>
        public Task Stopping { get; private set; }

        /// <summary>The web API's host name as clients use it: "127.0.0.1:port".</summary>
        public string Hostname => "127.0.0.1:" + Settings.WebPort;

        public static async Task<SiteHost> StartAsync(SiteSettings settings = null)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var host = new SiteHost(settings ?? new SiteSettings());
            await host.StartPartsAsync();
            return host;
        }

        private async Task StartPartsAsync()
        {
            var certificate = X509Certificate2.CreateFromPemFile(Settings.CertificateFile, Settings.KeyFile);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            if (!Settings.Log)
            {
                builder.Logging.ClearProviders();
            }
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, Settings.WebPort, l => l.UseHttps(certificate)));
            _web = builder.Build();
            var stopping = new TaskCompletionSource();
            _web.Lifetime.ApplicationStopping.Register(() => stopping.TrySetResult());
            Stopping = stopping.Task;
            WebApi.Map(_web, Store, Settings);
            Services.Map(_web, Store);

            Controller = new ControllerServer(Store, Settings);
            TrafficServer = new TrafficServer(Store, Settings, certificate);
            Discovery = new Discovery(Store, Settings);
            await _web.StartAsync();
            Controller.Start();
            TrafficServer.Start();
            Discovery.Start();
        }

        public async ValueTask DisposeAsync()
        {
            Discovery?.Stop();
            TrafficServer?.Stop();
            Controller?.Stop();
            if (_web != null)
            {
                await _web.StopAsync();
                await _web.DisposeAsync();
            }
        }
    }
}
