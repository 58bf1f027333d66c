/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML, then binds it to a new
 * LoggingViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoggingPage : ContentPage
    {
        public LoggingPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model, assigned after InitializeComponent has
            // created the XAML elements.
            BindingContext = new LoggingViewModel();
        }
    }
}
