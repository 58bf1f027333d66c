/*
 * A Xamarin.Forms StackLayout exposing bindable icon and text strings for its XAML markup. Each
 * setter skips an unchanged value, then stores it and raises a change notification.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconButtonView : StackLayout
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconButtonView), default(string));

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set
            {
                // Ordinal comparison treats only an exact character match as unchanged, so null
                // assigned over null also returns early.
                if (String.Equals(Icon, value, StringComparison.Ordinal))
                    return;

                SetValue(IconProperty, value);
                OnPropertyChanged(nameof(Icon));
            }
        }
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(IconButtonView), default(string));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (String.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }
        
        public IconButtonView()
        {
            // Builds the child views declared in the compiled XAML; they exist only after this
            // call.
            InitializeComponent();
        }
    }
}
