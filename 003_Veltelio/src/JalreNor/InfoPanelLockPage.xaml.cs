/*
 * Shows a Xamarin.Forms page bound to an InfoLockViewModel that it creates, starting the view
 * model each time the page appears and stopping it each time the page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPanelLockPage : ContentPage
    {
        InfoLockViewModel _lockViewModel;
        public InfoPanelLockPage()
        {
            InitializeComponent();
            // The same instance goes into the field and the binding context, so Start and Stop act
            // on the object the XAML bindings read.
            BindingContext = _lockViewModel = new InfoLockViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _lockViewModel.Start();
        }

        protected override void OnDisappearing()
        {
            _lockViewModel.Stop();
            base.OnDisappearing();
        }
    }
}
