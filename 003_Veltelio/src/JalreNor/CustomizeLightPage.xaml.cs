/*
 * Creates one view model as the page's binding source, starts it while the page is visible and
 * stops it on leaving, and turns combo box picks into a command call.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomizeLightPage : ContentPage
    {
        CustomizeLightViewModel _customizeLightViewModel;
        public CustomizeLightPage()
        {
            InitializeComponent();
            BindingContext = _customizeLightViewModel = new CustomizeLightViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _customizeLightViewModel.Start();
        }
        protected override void OnDisappearing()
        {
            _customizeLightViewModel.Stop();

            base.OnDisappearing();
        }

        private void comboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // A negative index means no selection, so no command runs.
            if (comboBox.SelectedIndex < 0)
            {
                return;
            }

            // The index is offset by two: index 0 passes 2, index 1 passes 3.
            _customizeLightViewModel.ChangeRoomLightStatusCommand.Execute(comboBox.SelectedIndex + 2);
        }
    }
}
