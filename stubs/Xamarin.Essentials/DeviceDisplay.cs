// Stand-in for Xamarin.Essentials DeviceDisplay and DisplayInfo: the screen's size and density
// and the keep-screen-on flag, held as plain static state.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        /// <summary>
        /// The main screen in pixels: a landscape 1280x800 panel at density 1.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1280, 800, 1);

        public static bool KeepScreenOn { get; set; }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }
}
