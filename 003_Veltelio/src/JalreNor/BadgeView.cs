/*
 * Wraps one centred label in a frame with no padding. Each of the three bindable properties copies
 * its new value straight onto that label when it changes, and the label is the only state the view
 * holds.
 */
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// A small frame showing BadgeValue in its centre, as a count over a tab.
    /// </summary>
    public class BadgeView : Frame
    {
        /// <summary>
        /// Until a value other than the -1 default is set, the change callback does not run and the
        /// label keeps its own font size.
        /// </summary>
        public static readonly BindableProperty BadgeFontSizeProperty = BindableProperty.Create(nameof(BadgeFontSize), typeof(double), typeof(BadgeView), -1d,
            propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable).badgeLabel.FontSize = (double)newValue);

        public static readonly BindableProperty BadgeFontColorProperty = BindableProperty.Create(nameof(BadgeFontColor), typeof(Color), typeof(BadgeView), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable).badgeLabel.TextColor = (Color)newValue);

        public static readonly BindableProperty BadgeValueProperty = BindableProperty.Create(nameof(BadgeValue), typeof(string), typeof(BadgeView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable).badgeLabel.Text = (string)newValue);

        readonly Label badgeLabel;

        public double BadgeFontSize
        {
            get => (double)GetValue(BadgeFontSizeProperty);
            set => SetValue(BadgeFontSizeProperty, value);
        }

        public Color BadgeFontColor
        {
            get => (Color)GetValue(BadgeFontColorProperty);
            set => SetValue(BadgeFontColorProperty, value);
        }

        public string BadgeValue
        {
            get => (string)GetValue(BadgeValueProperty);
            set => SetValue(BadgeValueProperty, value);
        }

        public BadgeView()
        {
            // Zero padding lets the label use the whole frame, with centring done both by the
            // layout options and by the text alignment.
            Padding = 0;
            badgeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Content = badgeLabel;
        }
    }
}
