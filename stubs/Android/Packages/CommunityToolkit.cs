// Stand-in for Xamarin.CommunityToolkit's Android XCT.Init (the app uses nothing of the toolkit)
// and a marker for the Xamarin.CommunityToolkit.Extensions namespace the head imports.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // Imported by the head, nothing used.
    internal static class NamespaceMarker
    {
    }
}
