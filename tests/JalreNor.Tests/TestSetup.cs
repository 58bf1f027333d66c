using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Veltelio;

namespace JalreNor.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Code page 1252, which the controller link uses, as Mono on Android has it; and discovery
        /// aimed at the Site's UDP port, so no test broadcasts.
        /// </summary>
        [ModuleInitializer]
        internal static void RegisterCodePages()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ControllerDiscovery.QueryEndPoint = new IPEndPoint(IPAddress.Loopback, 9778);
        }
    }
}
