/*
 * A Xamarin.Forms page that creates its own view model as its binding context, starts it each time
 * the page appears and stops it each time the page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoomPanelPage : ContentPage
    {
        RoomPanelViewModel _roomPanelViewModel;

        public RoomPanelPage()
        {
            InitializeComponent();
            // Keeping the same instance in the field lets the lifecycle overrides start and stop
            // the object the bindings use.
            BindingContext = _roomPanelViewModel = new RoomPanelViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _roomPanelViewModel.Start();
        }

        protected override void OnDisappearing()
        {
            _roomPanelViewModel.Stop();
            base.OnDisappearing();
        }
    }
}
