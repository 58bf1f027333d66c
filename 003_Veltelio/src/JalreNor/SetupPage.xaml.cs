/*
 * Builds the page from its compiled XAML, then binds it to a new SetupViewModel that is also kept
 * in a field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupPage : ContentPage
    {
        SetupViewModel _setupViewModel;

        public SetupPage()
        {
            InitializeComponent();

            // The view model is set as BindingContext after InitializeComponent, so the bindings
            // declared in the XAML resolve against it.
            BindingContext = _setupViewModel = new SetupViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
