/*
 * A Label whose appearance comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRoomView : Label
    {
        public UserRoomView()
        {
            // Loads the XAML-defined properties; skipping it leaves a plain Label.
            InitializeComponent();
        }
    }
}
