/*
 * A Label whose properties are set in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationView : Label
    {
        public NotificationView()
        {
            // Applies the properties set in the XAML.
            InitializeComponent();
        }
    }
}
