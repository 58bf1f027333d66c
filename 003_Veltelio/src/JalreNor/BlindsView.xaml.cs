/*
 * Grid-based view whose layout is defined in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlindsView : Grid
    {
        public BlindsView()
        {
            // Builds the XAML-declared children; named elements are null until this call.
            InitializeComponent();
        }
    }
}
