using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// A Slider that the Android head draws with 5 extra pixels at each end, room for the thumb's
    /// shadow. The head exports its renderer for this type under this name.
    /// </summary>
    public class CustomSliderRenderer : Slider
    {
    }
}
