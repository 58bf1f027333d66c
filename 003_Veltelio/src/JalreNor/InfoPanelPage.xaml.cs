/*
 * Xamarin.Forms page binding to its own view model, calling Start on appearing and Stop on
 * disappearing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPanelPage : ContentPage
    {
        private InfoPanelViewModel _infoPanelViewModel;

        public InfoPanelPage()
        {
            InitializeComponent();
            // Kept in the field so the lifecycle overrides reach the same instance the XAML binds
            // to.
            BindingContext = _infoPanelViewModel = new InfoPanelViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _infoPanelViewModel.Start();
        }

        protected override void OnDisappearing()
        {
            _infoPanelViewModel.Stop();

            base.OnDisappearing();
        }
    }
}
