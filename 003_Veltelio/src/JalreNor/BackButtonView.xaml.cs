/*
 * Defines a StackLayout whose child views come from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackButtonView : Xamarin.Forms.StackLayout
    {
        public BackButtonView ()
        {
            // Builds the XAML-declared children; without it the layout stays empty.
            InitializeComponent ();
        }
    }
}
