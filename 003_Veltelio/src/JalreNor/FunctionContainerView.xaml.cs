/*
 * A StackLayout whose child views are declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace JalreNor {
	[XamlCompilation ( XamlCompilationOptions.Compile ) ]
	public partial class FunctionContainerView : StackLayout {
		public FunctionContainerView () {
			// Named XAML elements stay null until this call runs.
			InitializeComponent ();
		}
	}
}
