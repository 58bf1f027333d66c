/*
 * Sets up the app at launch: the constructor loads the XAML and then runs OnInit, which points the
 * database at a per-platform folder and creates its two tables if they are missing. OnInit then
 * starts LifeCycleTimer, subscribes to the background sync message, loads the user config, and
 * records the build number and device model. It also makes the debug log folder, picks the first
 * page, and starts polling for network. InitialPage decides between online and offline handling,
 * but each of its paths ends in StartMainPage, which sets MainPage to a navigation page wrapping
 * MainPage. Exceptions are logged instead of rethrown, so the constructor itself does not fail.
 */
using JalreNor.HomePage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using JalreNor.API;
using JalreNor.Models.User;
using System.Threading.Tasks;
using System.Threading;
using Acr.UserDialogs;
using Xamarin.Forms.Internals;
using JalreNor.DataBases;
using System.IO;
using System;
using System.Linq;
using Syncfusion.XForms.ComboBox;

namespace JalreNor
{
    public partial class App : Application
    {

        #region Constructor
        public App()
        {
            InitializeComponent();
            // Runs after InitializeComponent so App-level XAML resources are loaded before
            // StartMainPage builds pages.
            OnInit();
        }

        #endregion


        #region Methods

        private void OnInit()
        {

            try
            {
                // On iOS this resolves to the Library folder next to Documents; on other platforms
                // it is LocalApplicationData. The path must be set before BasePathDatabase and the
                // table checks use it.
                DataBaseJalreNor.DatabasePath = Device.RuntimePlatform == Device.iOS ? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "..", "Library") : System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                DataBaseJalreNor.BasePathDatabase();

                // Tables are created only when absent, so rows from earlier launches are kept.
                if (!ProductionsModel.ExistsProdTable())
                    ProductionsModel.CreateProductionTable();
                if (!BracePeopleModel.ExistsPeopleTable())
                    BracePeopleModel.CreateBracePeopleTable();

                // Start LifeCycleTimer
                LifeCycleTimer.Start();

                // Register background task
                MessagingCenter.Subscribe<BackgroundSyncTask>(this, BackgroundSyncTask.BackgroundSyncTaskExecutedMessageName,
                    (BackgroundSyncTask task) =>
                    {
                        // On task execution send notification to update UI.
                        _ = Task.Run(BackgroundSyncTask.Execute);
                    });

                // Load user config file
                try
                {
                    // This inner try logs the inner exception and stack trace for config and page
                    // setup failures. The outer catch only logs the message for database or timer
                    // errors.
                    UserConfigs.LoadUserConfigFromFile();

                    // Get current version from this device
                    JalreNorSupport.JalreNorVersion = VersionTracking.CurrentBuild;

                    //Get device UUID
                    JalreNorSupport.UUID = DeviceInfo.Model;

                    //Make Folder to Logs Debug
                    CreateLogsFolder();

                    //Setup first screen
                    InitialPage();

                    // Thread.Sleep blocks the calling thread for a second; HasNetwork below
                    // rechecks on a timer without blocking. This runs from the App constructor.
                    Thread.Sleep(1000);
                    // Returns at once when online; when offline it only schedules timer rechecks
                    // and does not block startup.
                    HasNetwork();

                    // Only in Dev mode is the server URL written to the log.
                    if (JalreNorSupport.ModeSelected == "Dev")
                    {
                        JalreNorSupport.Log("JalreNor", "Mode: Dev -----------------------------" + "URL da AWS: " + JalreNorSupport.URLServerAddress, true);
                    }
                }
                catch (Exception ex)
                {
                    JalreNorSupport.Log("JalreNor", "Message: " + ex.Message + " -- Inner: " + ex.InnerException + " -- " + ex.StackTrace, true);
                }
            }
            catch (Exception ex)
            {
                JalreNorSupport.Log("JalreNor", "ERRO " + ex.Message, true);
            }
        }

        /// <summary>
        /// Creates LogsDebug under LocalApplicationData if it is missing; a creation failure is
        /// logged and startup continues.
        /// </summary>
        private void CreateLogsFolder()
        {
            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "LogsDebug");
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch(Exception ex)
                {
                    JalreNorSupport.Log("JalreNor", "Erro ao Criar Pasta de Logs" + ex.Message);
                }
            }
        }

        public void InitialPage()
        {
            try
            {
                // The online path needs internet access and both the build number and the mode to
                // be known; any other combination goes to the else branch.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && JalreNorSupport.JalreNorVersion != null && JalreNorSupport.ModeSelected != null)
                {
                    // The login call below uses .Result, which blocks the calling thread, here the
                    // App constructor, until LoginAsync finishes.
                    var accessToken = new Models.Authentication.AccessToken();

                    // The login is tried once; without a RequestId the main page still opens.
                    if (accessToken?.RequestId == null)
                    {
                        // Validate update server
                        accessToken = Task.Run(CurrentUserAPI.LoginAsync).Result;
                    }

                    // If LoginAsync returns null, reading CurrentVersion throws and the catch
                    // below still opens the main page. Both branches open the same page and differ
                    // only in the log text.
                    if (accessToken.CurrentVersion != JalreNorSupport.JalreNorVersion && accessToken?.RequestId != null)
                    {
                        JalreNorSupport.Log("JalreNor", "Atualizar app!", true);
                        StartMainPage();
                        return;
                    }
                    else
                    {
                        JalreNorSupport.Log("JalreNor", "App Updated!", true);
                        StartMainPage();
                        return;
                    }
                }
                else
                {
                    
                    // When the mode is unknown but the version is known, the mode and server URL
                    // are cleared. StartMainPage then takes its null-mode branch and silences the
                    // alarm.
                    if (JalreNorSupport.ModeSelected == null && JalreNorSupport.JalreNorVersion != null)
                    {
                        JalreNorSupport.ModeSelected = null;
                        JalreNorSupport.URLServerAddress = null;
                        JalreNorSupport.Log("JalreNor", "Mode or Number Zone null, user to select mode.", true);
                        StartMainPage();
                    }
                    else
                    {
                        // Redirect to offline or server unavailable dialog
                        JalreNorSupport.Log("JalreNor", "Offline or server unavailable!");
                        StartMainPage();
                        return;
                    }
                }
            }
            catch(Exception ex)
            {
                // Opening the main page on error keeps the app from being left without a MainPage.
                JalreNorSupport.Log("JalreNor", "Erro InitialPage: " + ex.Message);
                StartMainPage();
            }
        }

        public void StartMainPage()
        {
            try
            {
                // Both branches build the same page with the same bar colours; only the null-mode
                // case also sets SilencedAlarm on the root page.
                if (JalreNorSupport.ModeSelected == null)
                {
                    MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.FromHex("#083049"),
                        BarTextColor = Color.White
                    };
                    // The cast is valid because MainPage was just assigned a NavigationPage whose
                    // root is a MainPage.
                    var mainPage = (MainPage as NavigationPage).RootPage as MainPage;
                    mainPage.SilencedAlarm = true;
                }
                else
                {
                    MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.FromHex("#083049"),
                        BarTextColor = Color.White
                    };
                }
            }
            catch (Exception ex)
            {
                JalreNorSupport.Log("JalreNor", "Erro StartMainPage " + ex.Message);
            }
        }

        /// <summary>
        /// Rechecks every 2.5 s on a timer until internet is present, without blocking the caller.
        /// </summary>
        public void HasNetwork()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    JalreNorSupport.Log("Class Update", "Conectado ", false);
                    return;
                }
                else
                {
                    JalreNorSupport.Log("JalreNor", "Aguardando Conexão! ", false);
                    // The callback returns false, so each timer fires once. The recursive
                    // HasNetwork call schedules the next check, and the chain ends on the first
                    // check that finds internet.
                    Device.StartTimer(TimeSpan.FromMilliseconds(2500), () =>
                    {
                        HasNetwork();
                        return false;
                    });
                }
            }
            catch (Exception ex)
            {
                JalreNorSupport.Log("Class Update", "Erro: " + ex.Message);
            }
        }
        #endregion
    }
}
