/*
 * A StackLayout whose content is defined in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NightLightView : StackLayout
    {
        public NightLightView()
        {
            // Creates the XAML-defined children.
            InitializeComponent();
        }
    }
}
