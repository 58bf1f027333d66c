// Stand-in for Android.Views, Android.Widget, Android.Text and Android.Animation (Mono.Android):
// views that keep the properties the head sets (padding, layout parameters, elevation, system UI
// flags, text) and draw nothing.
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int PaddingLeft { get; private set; }

        public int PaddingRight { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Android.Animation.StateListAnimator StateListAnimator { get; set; }

        public float Elevation { get; set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        /// <summary>
        /// Top and bottom are dropped, where Android keeps all four sides.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingRight = right;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>
        /// Nothing is drawn, so the child is not kept.
        /// </summary>
        public void AddView(View child)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            /// <summary>
            /// Width and height are not kept, where Android stores both in the parameters.
            /// </summary>
            public LayoutParams(int width, int height)
            {
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int RightMargin { get; set; }
        }
    }

    public sealed class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new View(context);
        }

        public View DecorView { get; }
    }

    [global::System.Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    [global::System.Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 2,
        Fullscreen = 4,
        Immersive = 2048,
        ImmersiveSticky = 4096
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";

        public Android.Text.InputTypes InputType { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context)
        {
        }
    }
}

namespace Android.Text
{
    [global::System.Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationPassword = 128
    }
}

namespace Android.Animation
{
    public class StateListAnimator : Java.Lang.Object
    {
    }
}
