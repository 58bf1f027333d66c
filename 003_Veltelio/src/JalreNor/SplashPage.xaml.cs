/*
 * Splash screen that starts a background login check when it is constructed, then routes to the
 * lock page or the login page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
            // The check runs on a thread-pool task, so the constructor returns without waiting for
            // it.
            System.Threading.Tasks.Task.Run(() => InitAsync());
        }

        private async System.Threading.Tasks.Task InitAsync()
        {
            BackLog.AddBackLogInfo("Splash OnAppearing");
            var r = await App.IsUserLoggedInWithVeltelioClientsInitAsync().ConfigureAwait(false);
            // Only a zero result with a non-null client reaches the lock page; any other code goes
            // to login.
            if (r == 0 && App.Client != null)
            {
                // ConfigureAwait(false) leaves this continuation off the UI thread, so navigation
                // is posted back to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.NavigateToLockPage();
                });
            }
            else
            {
                // The flag is true only when the result code is 401.
                await App.NavidateToLogin(r == 401).ConfigureAwait(false);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
