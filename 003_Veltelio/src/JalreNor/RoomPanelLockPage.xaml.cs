/*
 * Builds a room control page whose content depends on which functions its view model reports as
 * available. The constructor creates one RoomLockViewModel, makes it the binding context, then
 * adds captioned containers to gridContentFunctions for available light, blinds, airflow and
 * heating, in that order. Airflow and heating each get a child view model stored on the page's
 * view model. Appearing starts the view model and disappearing stops it.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoomPanelLockPage : ContentPage
    {
        private RoomLockViewModel _roomLockViewModel;
        public RoomPanelLockPage()
        {
            InitializeComponent();
            
            BindingContext = _roomLockViewModel = new RoomLockViewModel();
            
            if (_roomLockViewModel.IsRoomLightAvailable)
            {
                SegmentedControlV2View.IsVisible = true;

                var fcf = new FunctionContainerView();
                // With light as the only function, the caption is left empty.
                fcf.Caption.Text = _roomLockViewModel.FuctionsCount == 1 ? string.Empty : AppResources.Light;

                var allOnOffLightsView = new AllOnOffLightsView();

                fcf.Children.Add(allOnOffLightsView);
                gridContentFunctions.Children.Add(fcf);
            }

            if (_roomLockViewModel.IsBlindsAvailable)
            {
                var fcf = new FunctionContainerView();
                fcf.Spacing = 8;
                fcf.Caption.Text = AppResources.Blinds;
                var blindsView = new BlindsView();

                fcf.Children.Add(blindsView);
                gridContentFunctions.Children.Add(fcf);
            }
            else if (_roomLockViewModel.IsRoomLightAvailable)
            {
                // Without blinds, a room with light gets a NightLightView added directly, outside
                // any FunctionContainerView.
                gridContentFunctions.Children.Add(new NightLightView());
            }

            if (_roomLockViewModel.IsAirFlowModusAvailable)
            {
                // A horizontal dimmer is used when several functions share the page and a vertical
                // one when airflow is the only function; the cast gives both branches the type
                // Grid.
                var grid = _roomLockViewModel.FuctionsCount != 1 ?
                    new HorizontalDimmerView() :
                    (Grid)new VerticalDimmerView();

                // The same child instance becomes both the dimmer's binding context and the page
                // view model's CustomizeAirViewModel.
                grid.BindingContext =
                    _roomLockViewModel.CustomizeAirViewModel = new CustomizeAirViewModel { IsChild = true };

                var fcf = new FunctionContainerView();
                fcf.Caption.Text = AppResources.Airflow;

                fcf.Children.Add(grid);
                gridContentFunctions.Children.Add(fcf);
            }

            if (_roomLockViewModel.IsThermostatAvailable)
            {
                var grid = _roomLockViewModel.FuctionsCount != 1 ?
                   new HorizontalDimmerView() :
                   (Grid)new VerticalDimmerView();
                grid.BindingContext =
                    _roomLockViewModel.CustomizeHeatViewModel = new CustomizeHeatViewModel { IsChild = true };
                
                var fcf = new FunctionContainerView();
                fcf.Caption.Text = AppResources.Heating;

                fcf.Children.Add(grid);
                gridContentFunctions.Children.Add(fcf);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _roomLockViewModel.Start();
        }

        protected override void OnDisappearing()
        {
            // The view model is stopped before base.OnDisappearing runs.
            _roomLockViewModel.Stop();

            base.OnDisappearing();
        }
    }
}
