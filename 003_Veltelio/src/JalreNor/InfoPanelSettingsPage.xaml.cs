/*
 * A page that uses one EventsLogViewModel as its binding context, starting it each time the page
 * appears and stopping it each time the page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfBarcode.XForms.Pdf417;

namespace JalreNor
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class InfoPanelSettingsPage : ContentPage
    {
        private EventsLogViewModel _eventsLogViewModel;
        public InfoPanelSettingsPage ()
		{
			InitializeComponent ();
            // Keeping the bound instance in the field lets the lifecycle overrides start and stop
            // the same view model the bindings use.
            BindingContext = _eventsLogViewModel = new EventsLogViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _eventsLogViewModel.Start();
        }

        protected override void OnDisappearing()
        {
            _eventsLogViewModel.Stop();
            base.OnDisappearing();
        }
    }
}
