/*
 * Android renderer for the shared CustomSliderRenderer element, built on the stock slider renderer
 * and only widening the native control's horizontal padding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using JalreNor;
using Android.Content;
using Xamarin.Forms.Platform.Android.AppCompat;
using AndroidX.Core.View;
using Android.Views;

[assembly: ExportRenderer(typeof(JalreNor.CustomSliderRenderer), typeof(JalreNor.Droid.CustomSliderRenderer))]
namespace JalreNor.Droid
{
    public class CustomSliderRenderer : SliderRenderer
    {
        public CustomSliderRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            // The base call creates Control, so the padding can only be changed after it.
            base.OnElementChanged(e);
            // Leaves some room for shadows
            Control.SetPadding(Control.PaddingLeft + 5, 0,
                Control.PaddingRight + 5, 0);
        }
    }
}
