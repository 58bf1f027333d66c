// Stand-in for the Xamarin.Forms Android renderer bases the head derives from
// (Xamarin.Forms.Platform.Android: IVisualElementRenderer, ElementChangedEventArgs, SliderRenderer;
// .AppCompat: FrameRenderer). The platform (FormsAppCompatActivity) makes the renderer registered
// for a shown element's type and attaches it with SetElement.
using System;
using System.ComponentModel;
using AndroidX.CardView.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            NewElement = newElement;
        }

        public TElement NewElement { get; }
    }

    public class SliderRenderer : global::Android.Views.ViewGroup, IVisualElementRenderer
    {
        public SliderRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        public Slider Element { get; private set; }

        /// <summary>
        /// The native SeekBar, made when the first element is attached.
        /// </summary>
        public global::Android.Widget.SeekBar Control { get; private set; }

        /// <summary>
        /// Attaches the renderer to the slider (null detaches it) and raises OnElementChanged.
        /// </summary>
        public void SetElement(Slider element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<Slider>(oldElement, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((Slider)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            if (e.NewElement != null && Control == null)
            {
                Control = new global::Android.Widget.SeekBar(Context);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// The renderer is the CardView itself.
    /// </summary>
    public class FrameRenderer : CardView, IVisualElementRenderer
    {
        public FrameRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected CardView Control => this;

        protected Frame Element { get; private set; }

        /// <summary>
        /// Attaches the renderer to the frame (null detaches it): raises OnElementChanged, then
        /// passes the frame's property changes to OnElementPropertyChanged.
        /// </summary>
        public void SetElement(Frame element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<Frame>(oldElement, element));
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((Frame)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
