using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// A Frame with a shadow depth. The Android renderer hands Elevation to the native view as it
    /// is, in pixels.
    /// </summary>
    public class MaterialFrame : Frame
    {
        public static readonly BindableProperty ElevationProperty = BindableProperty.Create(nameof(Elevation), typeof(float), typeof(MaterialFrame), 4f);

        public float Elevation
        {
            get => (float)GetValue(ElevationProperty);
            set => SetValue(ElevationProperty, value);
        }
    }
}
