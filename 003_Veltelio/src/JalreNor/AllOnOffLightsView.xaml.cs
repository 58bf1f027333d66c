/*
 * Backs a XAML-defined stack layout whose markup is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AllOnOffLightsView : StackLayout
	{
		public AllOnOffLightsView()
		{
			// Builds the child views declared in the paired markup.
			InitializeComponent();
		}
	}
}
