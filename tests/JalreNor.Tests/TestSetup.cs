using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Veltelio;

namespace JalreNor.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Code page 1252, which the controller link uses, as Mono on Android has it; discovery
        /// aimed at the Site's UDP port, so no test broadcasts; the support-ticket and radio services
        /// aimed at the Site; and the run's own data folder.
        /// </summary>
        [ModuleInitializer]
        internal static void RegisterCodePages()
        {
            // The app's database, secure storage, log and the stand-in device's files go to a
            // folder of this run.
            var data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "JalreNor.Tests", System.Guid.NewGuid().ToString());
            System.Environment.SetEnvironmentVariable("HOME", data);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            System.Environment.SetEnvironmentVariable("XAMARIN_ESSENTIALS_STORAGE", System.IO.Path.Combine(data, "essentials"));
            System.Environment.SetEnvironmentVariable("ANDROID_STANDIN_DATA", System.IO.Path.Combine(data, "android"));
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ControllerDiscovery.QueryEndPoint = new IPEndPoint(IPAddress.Loopback, 9778);
            Veltelio.WebClient.FreshdeskApiUrl = "https://127.0.0.1:5443/freshdesk/api/v2/";
            Veltelio.WebClient.RadioDirectoryUrl = "https://127.0.0.1:5443/radiotime/";
        }
    }
}
