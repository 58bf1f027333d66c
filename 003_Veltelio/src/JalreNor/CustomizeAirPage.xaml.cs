/*
 * A page that creates its own view model as binding context, starts it when the page appears and
 * stops it when it disappears, and passes combo box selections to the view model's air-flow mode
 * command as the selected index.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;




namespace JalreNor

{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class CustomizeAirPage : ContentPage





    {


        CustomizeAirViewModel _customizeAirViewModel;
        public CustomizeAirPage()

        {

            InitializeComponent();
            
            // The field keeps the same view model that bindings use, so the lifecycle and
            // selection handlers act on it.
            BindingContext = _customizeAirViewModel = new CustomizeAirViewModel();
                
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            _customizeAirViewModel.Start() ;
        }

        protected override void OnDisappearing()
        {
            _customizeAirViewModel.Stop();

            base.OnDisappearing();
        }
        void comboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // A negative index, such as -1 when nothing is selected, is skipped so the command
            // only receives real positions.
            if (comboBox.SelectedIndex < 0)
            {
                return;
            }

            _customizeAirViewModel.ChangeAirFlowModusStatusCommand.Execute(comboBox.SelectedIndex);


        }

    }

}
