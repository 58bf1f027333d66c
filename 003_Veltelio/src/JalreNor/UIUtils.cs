/*
 * Supplies shared UI values and helpers: fonts, sizes and gradient names read once from the
 * application resources, plus a small-screen test, a yes/no dialog, main-thread invocation, a
 * guarded page pop and a toast. The static fields are filled in textual order and then the static
 * constructor body runs, on first use of the class. Application.Current and its resources must
 * therefore already be loaded by then. A missing key makes the resource indexer throw, and the
 * type then fails to initialize.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalreNor
{
    public static partial class UIUtils
    {
        public static readonly double DefaultFontSizePlusOne =
            Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Default, typeof(Xamarin.Forms.Label)) + 1.0;

        /// <summary>
        /// The resource is an OnPlatform&lt;string&gt;, and casting it to string uses its
        /// conversion to pick the value for the running platform.
        /// </summary>
        public static readonly string FontAwesomeSolidString = (string) (Xamarin.Forms.OnPlatform<string>) (Xamarin.Forms.Application.Current.Resources["FontAwesomeSolidString"]);

        public static readonly string FontAwesomeLightString = (string) (Xamarin.Forms.OnPlatform<string>) (Xamarin.Forms.Application.Current.Resources["FontAwesomeLightString"]);

        public static readonly string FontFontelloEventsString = (string) (Xamarin.Forms.OnPlatform<string>) (Xamarin.Forms.Application.Current.Resources["FontFontelloEventsString"]);

        /// <summary>
        /// This is half the chosen style's button width, so a width of 80 gives 40. It calls
        /// IsASmallDevice, which therefore runs and logs during type initialization.
        /// </summary>
        public static readonly float BiggestStackButtonCorner =
            (float) ((double) (Xamarin.Forms.OnIdiom<double>)(IsASmallDevice()
                         ? SmallDevicesStyle.SharedInstance["BiggestStackButtonWidth"]
                         : GeneralDevicesStyle.SharedInstance["BiggestStackButtonWidth"]) / 2.0);

        public static readonly double SmallButtonsLayoutSpacing =
            (double) (Xamarin.Forms.OnIdiom<double>)(IsASmallDevice()
                ? SmallDevicesStyle.SharedInstance["SmallButtonsLayoutSpacing"]
                : GeneralDevicesStyle.SharedInstance["SmallButtonsLayoutSpacing"]);

        public static readonly string RedGradient = Xamarin.Forms.Application.Current.Resources["RedGradient"].ToString();
        public static readonly string GreenGradientOn = Xamarin.Forms.Application.Current.Resources["GreenGradientOn"].ToString();
        public static readonly string BlueGradient = Xamarin.Forms.Application.Current.Resources["BlueGradient"].ToString();
        public static readonly string YellowGradient = Xamarin.Forms.Application.Current.Resources["YellowGradient"].ToString();

        private const int smallWeightResolution = 600;
        private const int smallHeightResolution = 1024;

        public static readonly Xamarin.Forms.Color RedColor;

        static UIUtils()
        {
            RedColor = (Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["AccentRedColor"];
        }

        /// <summary>
        /// Compares the main display's width and height so that the result does not depend on
        /// orientation. In portrait the width must be at most 600 and the height at most 1024; in
        /// landscape the two limits swap. A 600 x 1024 portrait or 1024 x 600 landscape screen
        /// counts as small, while 720 x 1280 does not.
        /// </summary>
        public static bool IsASmallDevice()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            double width = displayInfo.Width;
            double height = displayInfo.Height;
            BackLog.AddBackLogInfo($"Height:{height} Width:{width}");
            if (height > width)
            {
                return (width <= smallWeightResolution
                        && height <= smallHeightResolution);
            }
            return (width <= smallHeightResolution
                && height <= smallWeightResolution); 
        }

        public static IYesNoDialog GetYesNoDialog(string title, string message,
            System.Action actionYes, string yesButtonText = null, string noButtonText = null)
        {
            // NewInstance gives each call its own dialog object. If no implementation is
            // registered, the result is null, nothing is shown and null is returned.
            IYesNoDialog dialog = Xamarin.Forms.DependencyService.Get<IYesNoDialog>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
            if (dialog != null)
            {
                // Initialize the dialog with the right data and actions
                dialog.SetTitle(title);
                dialog.SetText(message);
                dialog.SetYesButton(yesButtonText ?? AppResources.Yes, actionYes);
                dialog.SetNoButton(noButtonText ?? AppResources.No, null);
                // Show the dialog
                dialog.Show();
            }
            return dialog;
        }

        public static async Task InvokeOnMainThreadAsync(System.Action action)
        {
            // The completion source lets the caller await work posted to the main thread and
            // receive its exception, which BeginInvokeOnMainThread alone does not give back.
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    tcs.TrySetResult(true);
                }
                catch (System.Exception exception)
                {
                    tcs.TrySetException(exception);
                }
            });
            // Because of ConfigureAwait(false), the caller may resume on a pool thread rather than
            // the main thread.
            await tcs.Task.ConfigureAwait(false);
        }

        public static async Task NavigationPopAsync(Xamarin.Forms.INavigation navigation)
        {
            // An empty stack is skipped instead of calling PopAsync on it.
            if (navigation.NavigationStack.Count > 0)
            {
                await navigation.PopAsync(true);
            }
        }

        /// <summary>
        /// Builds and displats a toast in the UI thread
        /// </summary>
        public static void ShowToast(string message)
        {
            // Create a new toast
            var cfg = new Acr.UserDialogs.ToastConfig(message)
            {
                Duration = System.TimeSpan.FromSeconds(30),
                Position = Acr.UserDialogs.ToastPosition.Top
            };

            // Show the toast
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // The config is built on the calling thread and only the display is posted, so
                // ShowToast returns before the toast appears.
                Acr.UserDialogs.UserDialogs.Instance.Toast(cfg);
            });
        }
    }
}
