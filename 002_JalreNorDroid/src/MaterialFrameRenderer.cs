/*
 * Renders MaterialFrame on Android by copying the element's Elevation onto both the renderer view
 * and its native control. OnElementChanged applies it when an element attaches, and
 * OnElementPropertyChanged applies it again whenever Elevation changes, both through
 * UpdateElevation.
 */
using Xamarin.Forms.Platform.Android.AppCompat;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Content;
using JalreNor;
using AndroidX.Core.View;

[assembly: ExportRenderer(typeof(MaterialFrame), typeof(JalreNor.Droid.MaterialFrameRenderer))]
namespace JalreNor.Droid
{
    public class MaterialFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public MaterialFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the renderer is being detached, so there is no Elevation to
            // read.
            if (e.NewElement == null)
                return;

            UpdateElevation();
        }

        void UpdateElevation()
        {
            MaterialFrame element = (MaterialFrame)Element;
            // An empty StateListAnimator removes any state-driven elevation animation, so the
            // values set below stay in effect.
            Control.StateListAnimator = new Android.Animation.StateListAnimator();
            ViewCompat.SetElevation(this, element.Elevation);
            ViewCompat.SetElevation(Control, element.Elevation);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The property is matched by its string name, and only an Elevation change triggers an
            // update.
            if (e.PropertyName == "Elevation")
                UpdateElevation();
        }
    }
}
