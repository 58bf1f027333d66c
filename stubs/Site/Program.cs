// Stand-in for the cloud service, the home controller, the traffic server and the controllers' UDP
// discovery reply. Settings come from appsettings.json beside the program and the command line,
// e.g. "dotnet run --project stubs/Site -- --WebPort 5443 --SeedFile my-site.json".
using JalreNor.Site;
using Microsoft.Extensions.Configuration;

var settings = new SiteSettings { Log = true };
new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
    .AddCommandLine(args)
    .Build()
    .Bind(settings);

await using var site = await SiteHost.StartAsync(settings);
Console.WriteLine($"Site: web https://{site.Hostname}/api, controller 127.0.0.1:{settings.ControllerPort}, " +
                  $"traffic server 127.0.0.1:{settings.TrafficServerPort}, discovery udp 127.0.0.1:{settings.DiscoveryPort}");
await site.Stopping;
