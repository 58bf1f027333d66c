/*
 * Hosts a heating-settings screen that sends combo box selections to its view model, and starts
 * that view model on appearing and stops it on disappearing.
 */
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomizeHeatPage : ContentPage
    {
        private CustomizeHeatViewModel _customizeHeatViewModel;

        public CustomizeHeatPage()
        {
            InitializeComponent();
            // The same instance is kept in the field so the event handler and the bindings act on
            // one view model.
            BindingContext = _customizeHeatViewModel = new CustomizeHeatViewModel();
        }

        private void comboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // A negative index means no item is selected, so nothing is sent.
            if (comboBox.SelectedIndex < 0)
            {
                return;
            }
            // The command receives the position in the list, not the selected item.
            _customizeHeatViewModel.ChangeThermostatModusStatusCommand.Execute(comboBox.SelectedIndex);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _customizeHeatViewModel.Start();
        }

        protected override void OnDisappearing()
        {
            _customizeHeatViewModel.Stop();
            base.OnDisappearing();
        }
    }
}
