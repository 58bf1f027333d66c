/*
 * Builds a round, tappable icon-and-caption control: a Frame holding an Image, with a Label
 * stacked below. Each bindable property's change callback drives one child. ButtonWidth and
 * GradientStyle are turned into the frame's size, corner radius and CSS class, while text, font
 * size, icon source, icon style and rotation are copied straight onto the label or image. A single
 * tap recognizer on the whole stack leads to OnTapped. The icon and caption are marked
 * input-transparent.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;

namespace JalreNor
{
    /// <summary>
    /// A round button with an icon and a caption below it. The circle takes the CSS class named by
    /// GradientStyle from /Assets/Styles.css; a tap runs ClickCommand with ClickCommandParameter
    /// while IsClickable is true.
    /// </summary>
    public class GradientImageButton : StackLayout
    {
        /// <summary>
        /// The callback runs only when the value changes from the default -1. Until ButtonWidth is
        /// set, the circle keeps the frame's own sizing.
        /// </summary>
        public static readonly BindableProperty ButtonWidthProperty = BindableProperty.Create(nameof(ButtonWidth), typeof(double), typeof(GradientImageButton), -1d,
            propertyChanged: (bindable, oldValue, newValue) => ((GradientImageButton)bindable).UpdateButtonWidth());

        /// <summary>
        /// As with ButtonWidth, the default -1 never reaches the label. Only a value that is set
        /// gets copied to label.FontSize unchanged.
        /// </summary>
        public static readonly BindableProperty TextSizeProperty = BindableProperty.Create(nameof(TextSize), typeof(double), typeof(GradientImageButton), -1d,
            propertyChanged: (bindable, oldValue, newValue) => ((GradientImageButton)bindable).label.FontSize = (double)newValue);

        public static readonly BindableProperty GradientStyleProperty = BindableProperty.Create(nameof(GradientStyle), typeof(string), typeof(GradientImageButton), null,
            propertyChanged: (bindable, oldValue, newValue) => ((GradientImageButton)bindable).UpdateGradientStyle());

        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(nameof(ClickCommand), typeof(ICommand), typeof(GradientImageButton), null);

        public static readonly BindableProperty ClickCommandParameterProperty = BindableProperty.Create(nameof(ClickCommandParameter), typeof(object), typeof(GradientImageButton), null);

        /// <summary>
        /// These callbacks write to child fields that the constructor assigns, so they act on
        /// values set after construction, such as values from bindings or XAML.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(GradientImageButton), null,
            propertyChanged: (bindable, oldValue, newValue) => ((GradientImageButton)bindable).label.Text = (string)newValue);

        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(GradientImageButton), null,
            propertyChanged: (bindable, oldValue, newValue) => ((GradientImageButton)bindable).icon.Source = (ImageSource)newValue);

        public static readonly BindableProperty IconImageStyleProperty = BindableProperty.Create(nameof(IconImageStyle), typeof(Style), typeof(GradientImageButton), null,
            propertyChanged: (bindable, oldValue, newValue) => ((GradientImageButton)bindable).icon.Style = (Style)newValue);

        /// <summary>
        /// There is no change callback; OnTapped reads the current value on each tap.
        /// </summary>
        public static readonly BindableProperty IsClickableProperty = BindableProperty.Create(nameof(IsClickable), typeof(bool), typeof(GradientImageButton), true);

        public static readonly BindableProperty IconRotationProperty = BindableProperty.Create(nameof(IconRotation), typeof(double), typeof(GradientImageButton), 0d,
            propertyChanged: (bindable, oldValue, newValue) => ((GradientImageButton)bindable).icon.Rotation = (double)newValue);

        /// <summary>
        /// Read from the assembly once and shared by every button.
        /// </summary>
        static StyleSheet styleSheet;

        /// <summary>
        /// The constructor builds these three children once; later code only restyles them.
        /// </summary>
        readonly Frame circle;
        readonly Image icon;
        readonly Label label;

        /// <summary>
        /// Width and height of the circle; values of 0 or less leave its size to the layout.
        /// </summary>
        public double ButtonWidth
        {
            get => (double)GetValue(ButtonWidthProperty);
            set => SetValue(ButtonWidthProperty, value);
        }

        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        /// <summary>
        /// A class name from /Assets/Styles.css, such as "radialGradientStyleWithCssTrans".
        /// </summary>
        public string GradientStyle
        {
            get => (string)GetValue(GradientStyleProperty);
            set => SetValue(GradientStyleProperty, value);
        }

        public ICommand ClickCommand
        {
            get => (ICommand)GetValue(ClickCommandProperty);
            set => SetValue(ClickCommandProperty, value);
        }

        public object ClickCommandParameter
        {
            get => GetValue(ClickCommandParameterProperty);
            set => SetValue(ClickCommandParameterProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource IconImageSource
        {
            get => (ImageSource)GetValue(IconImageSourceProperty);
            set => SetValue(IconImageSourceProperty, value);
        }

        /// <summary>
        /// Style of the icon image; it may set the image's Source instead of IconImageSource.
        /// </summary>
        public Style IconImageStyle
        {
            get => (Style)GetValue(IconImageStyleProperty);
            set => SetValue(IconImageStyleProperty, value);
        }

        /// <summary>
        /// True by default; while false a tap does nothing.
        /// </summary>
        public bool IsClickable
        {
            get => (bool)GetValue(IsClickableProperty);
            set => SetValue(IsClickableProperty, value);
        }

        /// <summary>
        /// Rotation of the icon in degrees, clockwise.
        /// </summary>
        public double IconRotation
        {
            get => (double)GetValue(IconRotationProperty);
            set => SetValue(IconRotationProperty, value);
        }

        public GradientImageButton()
        {
            // Only the first button loads the sheet. Every button then adds it to its own
            // Resources, which is where the circle's StyleClass finds the gradient classes.
            if (styleSheet == null)
            {
                styleSheet = StyleSheet.FromResource("Assets/Styles.css", typeof(GradientImageButton).Assembly);
            }
            Resources.Add(styleSheet);

            icon = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };

            // IsClippedToBounds cuts the icon to the rounded corners. The background is
            // transparent, so the look comes from the CSS class that UpdateGradientStyle sets.
            circle = new Frame
            {
                Padding = 0,
                HasShadow = false,
                IsClippedToBounds = true,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                Content = icon
            };

            label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };
            // This is a dynamic resource, so the caption picks up GrayTextColor3 even if that
            // resource is defined later or changes.
            label.SetDynamicResource(Label.TextColorProperty, "GrayTextColor3");

            Children.Add(circle);
            Children.Add(label);

            // The recognizer sits on the stack itself, not on the circle, so every tap goes
            // through OnTapped and its IsClickable check.
            var tap = new TapGestureRecognizer();
            tap.Tapped += OnTapped;
            GestureRecognizers.Add(tap);
        }

        void OnTapped(object sender, EventArgs e)
        {
            if (!IsClickable)
            {
                return;
            }

            // The command and parameter are each read once, so CanExecute and Execute see the same
            // pair.
            var command = ClickCommand;
            var parameter = ClickCommandParameter;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        void UpdateButtonWidth()
        {
            var width = ButtonWidth;
            // A ButtonWidth of 60 gives a 60 by 60 circle with corner radius 30. A width of 0 or
            // less sets all three values back to -1, the frame's unset value.
            circle.WidthRequest = width > 0 ? width : -1;
            circle.HeightRequest = width > 0 ? width : -1;
            // Half the width as corner radius draws the frame as a circle.
            circle.CornerRadius = width > 0 ? (float)(width / 2) : -1;
        }

        void UpdateGradientStyle()
        {
            // A null or empty name clears the class list instead of applying an unnamed class, and
            // the circle then has no gradient class.
            circle.StyleClass = string.IsNullOrEmpty(GradientStyle) ? null : new[] { GradientStyle };
        }
    }
}
