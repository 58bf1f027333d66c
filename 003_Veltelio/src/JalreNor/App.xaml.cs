using Polly;
using Veltelio;
using Veltelio.ProjectData;
using Veltelio.UnityWebService.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using JalreNor.LockPages;
using JalreNor.Pages;
using JalreNor.Pages.Cleaning;
using JalreNor.Pages.Setup;
using JalreNor.Styles;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace JalreNor
{
    public partial class App : Application
    {
        public static JalreNorClient Client;
        public static GetZoneDetailsResponse Zone;
        public static DateTime AppStartTime;
        public static bool IsExiting, IsCleaning;
        public static WallPanelType PanelType;

        public App()
        {
            // Clears any sleeping state left from a previous run before the client is used.
            JalreNorClient.IsSleeping = false;
            //get start time
            AppStartTime = DateTime.Now;
            BackLog.AddBackLogInfo($"App Started: {AppStartTime:yyyy-MM-dd HH:mm:ss}");
            BackLog.AddBackLogInfo($"App Version: {Utils.AppVersion()}");

            //initialize the components
            InitializeComponent();

            //load app style
            LoadStyles();

            MainPage = new SplashPage();
        }
        /// <summary>
        ///     // Sets the current App instance
        /// </summary>
        public static App Current
        {
            get => Application.Current as App;
            set => Application.Current = value;
        }

        /// <summary>
        /// The top page of the navigation stack, including one held as a MasterDetailPage detail;
        /// otherwise MainPage itself.
        /// </summary>
        internal Page CurrentPage
        {
            get
            {
                Page currentPage = null;
                NavigationPage navigationPage = MainPage as NavigationPage;
                if (navigationPage is null)
                {
                    if (MainPage is MasterDetailPage masterDetailPage)
                    {
                        navigationPage = masterDetailPage.Detail as NavigationPage;
                    }
                }
                if (navigationPage is null)
                {
                    currentPage = MainPage;
                }
                else
                {
                    currentPage = navigationPage.CurrentPage;
                }

                return currentPage;
            }
        }

        /// <summary>
        ///     loads the style based on the size of the device
        /// </summary>
        private void LoadStyles()
        {
            // Styles are merged before the first page is created so that it picks them up.
            if (UIUtils.IsASmallDevice())
            {
                dictionary.MergedDictionaries.Add(SmallDevicesStyle.SharedInstance);
            }
            else
            {
                dictionary.MergedDictionaries.Add(GeneralDevicesStyle.SharedInstance);
            }
        }

        /// <summary>
        /// Returns 0 only when the saved login checks out and global data is restored. Returns 1
        /// when there is no saved login, the check returns false or a non-API error is thrown, and
        /// the API status code on an ApiException.
        /// </summary>
        public static async Task<int> IsUserLoggedInWithVeltelioClientsInitAsync()
        {
            Login login = await DbHelper.Connection.Table<Login>().FirstOrDefaultAsync().ConfigureAwait(false);
            int error = 1;
            if (login != null)
            {


                Token token = new Token(login.Hostname, login.Username, login.Id, login.Secret, login.Site,
                    login.ClientType);

                // Drops the old client's subscription before it is replaced, so it is not left
                // subscribed.
                Client?.Unsubscribe();
                Client = new JalreNorClient(token);

                try
                {
                    // Retries follow SetupRetryPolicy; whatever still fails after the retries is
                    // caught below.
                    var isLogged = await RetryPolicyHelper.SetupRetryPolicy
                                   .ExecuteAsync(async () => await Client.CheckUserLoggedInAsync(login).ConfigureAwait(false))
                                   .ConfigureAwait(false);
                    if (isLogged)
                    {
                        await AppData.Global.RestoreAsync().ConfigureAwait(false);
                        error = 0;
                    }
                }
                catch (Exception exception)

                {
                    if (exception is ApiException apiException)
                    {
                        error = apiException.StatusCode;
                    }
                }
            }


            return error;
        }

        /// <summary>
        /// A second call made while a cleanup is running returns at once and does no cleanup
        /// itself.
        /// </summary>
        public static async Task CleanAppVars(bool isUnauthorised, bool isRehashCompleted = false)
        {
            if (IsCleaning)
            {
                return;
            }

            IsCleaning = true;

            Client?.Unsubscribe();

            // After a completed rehash the saved login row is kept.
            if (!isRehashCompleted)
            {
                try
                {
                    await DbHelper.Connection.DeleteAllAsync<Login>().ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }

            // The server token and stored token are cleared only on a plain logout. Failures are
            // ignored so that the local state below is still reset.
            if (isUnauthorised is false && isRehashCompleted is false)
            {
                try
                {
                    if (Client != null)
                    {
                        await Client.DeleteTokenAsync().ConfigureAwait(false);
                    }

                    await DbHelper.RefreshTokenStorage(string.Empty, string.Empty, string.Empty).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }

            // These are reset whatever the flags are.
            Client = null;
            Zone = null;
            AppData.Global.Clear();
            Utils.MediaService.StopPlaying();

            // Only a completed rehash goes back to the splash page, and only when that page is not
            // already shown.
            if (isRehashCompleted)
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    if (Current.MainPage.GetType() != typeof(SplashPage))
                        Application.Current.MainPage = new SplashPage();
                });
            }

            IsCleaning = false;
        }

        public static void NavigateToSetupPage()
        {
            Application.Current.MainPage = new NavigationPage(new SetupPage());
        }

        /// <summary>
        /// Subscribes before the lock page is shown. A panel type other than these three leaves
        /// MainPage as it is.
        /// </summary>
        public static void NavigateToLockPage()
        {
            Client?.Subscribe();
            if (PanelType==WallPanelType.Inside)
            {
                Application.Current.MainPage=new NavigationPage(new RoomPanelLockPage());

            }
            else if (PanelType == WallPanelType.Outside)
            {
                Application.Current.MainPage = new NavigationPage(new InfoPanelLockPage());
                
            }
            else if (PanelType == WallPanelType.HcWc)
            {
                Application.Current.MainPage = new NavigationPage(new HCWCLockPage());
            }
        }

        /// <summary>
        /// Repeated calls while one is running are ignored. The cleanup call leaves
        /// isRehashCompleted false, so the saved login is always deleted here.
        /// </summary>
        public static async Task NavidateToLogin(bool isUnauthorised)
        {
            if (IsExiting)
            {
                return;
            }

            IsExiting = true;

            await CleanAppVars(isUnauthorised).ConfigureAwait(false);

            // CleanAppVars skips token storage when unauthorised, so it is cleared here instead.
            if (isUnauthorised)
            {
                await DbHelper.RefreshTokenStorage(string.Empty, string.Empty, string.Empty).ConfigureAwait(false);
            }
            
            Global.Project =null;
            Global.Token = null;
            // Page changes run on the main thread. The screen may sleep again only when the setup
            // page is not already shown.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                if (Current.MainPage.GetType() != typeof(SetupPage))
                {
                    DeviceDisplay.KeepScreenOn = false;
                    NavigateToSetupPage();
                }
            });

            IsExiting = false;
        }

        /// <summary>
        /// Android reads the asset into memory, iOS loads it from a file path, and other platforms
        /// get null.
        /// </summary>
        public static X509Certificate2 GetCertificate(string fileName)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                using (Stream assetStream = DependencyService.Get<IAssetStream>().GetAssetStream(fileName))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        assetStream.CopyTo(memoryStream);
                        return new X509Certificate2(memoryStream.ToArray());
                    }
                }
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                return new X509Certificate2(fileName);
            }

            return null;
        }

        protected override void OnStart()
        {
            AppCenter.Start("android={Your Android App secret here};" +
                  "uwp={Your UWP App secret here};" +
                  "ios={Your iOS App secret here}"
                  , typeof(Analytics), typeof(Crashes));
          
            
            SyncfusionLicenseProvider.RegisterLicense("{Your Syncfusion license key here}");
        }

        protected override void OnSleep()
        {
            Client?.Sleep();
        }

        protected override void OnResume()
        {
            Client?.Resume();
        }
    }

}
