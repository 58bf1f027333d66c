/*
 * Shows a settings page bound to a GlobalSettingsViewModel made with it, starting that model
 * whenever the page appears and stopping it whenever it disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.XForms.ComboBox;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GlobalSettingsPage : ContentPage
    {
        GlobalSettingsViewModel _globalSettingsViewModel;
        
        public GlobalSettingsPage()
        {
            InitializeComponent();

            // Kept in the field so the lifecycle overrides start and stop the same instance the
            // bindings read.
            BindingContext = _globalSettingsViewModel = new GlobalSettingsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _globalSettingsViewModel.Start();
        }

        protected override void OnDisappearing()
        {
            _globalSettingsViewModel.Stop();
            base.OnDisappearing();
        }
    }
}
