// Stand-in for FFImageLoading.Forms' CachedImage: a plain Xamarin.Forms Image, which loads its
// Source itself without FFImageLoading's cache.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
