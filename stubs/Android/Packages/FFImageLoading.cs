// Stand-in for FFImageLoading's Android part: ImageService.Initialize accepts the configuration,
// CachedImageRenderer.Init has no renderer to register (the stand-in CachedImage is a plain
// Xamarin.Forms Image), and a marker for the FFImageLoading.Gif namespace the head imports.
namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public void Initialize(Config.Configuration configuration)
        {
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace FFImageLoading.Gif
{
    // Imported by the head, nothing used.
    internal static class NamespaceMarker
    {
    }
}
