using System.Runtime.CompilerServices;
using System.Text;

namespace JalreNor.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Code page 1252, which the controller link uses, as Mono on Android has it.
        /// </summary>
        [ModuleInitializer]
        internal static void RegisterCodePages()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
