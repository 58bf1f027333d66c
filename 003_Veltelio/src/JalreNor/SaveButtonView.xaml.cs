/*
 * A Label whose appearance comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveButtonView : Label
    {
        public SaveButtonView()
        {
            // Without this call, none of the XAML settings are applied.
            InitializeComponent();
        }
    }
}
