/*
 * Xamarin.Forms page that loads its compiled XAML layout and binds it to a new view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HCWCLockPage : ContentPage
    {
        public HCWCLockPage()
        {
            InitializeComponent();

            // Each page instance creates its own view model, so pages share no binding state.
            BindingContext = new RoomLockViewModel();
        }
    }
}
