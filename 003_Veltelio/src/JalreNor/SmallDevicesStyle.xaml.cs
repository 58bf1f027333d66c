using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// The keys of GeneralDevicesStyle that the pages use, with smaller values, for displays of at
    /// most 600 by 1024 pixels (UIUtils.IsASmallDevice).
    /// </summary>
    public partial class SmallDevicesStyle : ResourceDictionary
    {
        public SmallDevicesStyle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Built once on first use; every caller shares these resources.
        /// </summary>
        public static SmallDevicesStyle SharedInstance { get; } = new SmallDevicesStyle();
    }
}
