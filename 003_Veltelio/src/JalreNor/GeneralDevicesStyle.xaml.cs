/*
 * A Xamarin.Forms resource dictionary filled from its XAML and exposed through one shared static
 * instance.
 */
using Xamarin.Forms;

namespace JalreNor
{
    public partial class GeneralDevicesStyle : ResourceDictionary
    {
        public GeneralDevicesStyle()
        {
            // Loads the entries from the paired XAML; without this call the dictionary stays
            // empty.
            InitializeComponent();
        }

        public static GeneralDevicesStyle SharedInstance { get; } = new GeneralDevicesStyle();
    }
}
