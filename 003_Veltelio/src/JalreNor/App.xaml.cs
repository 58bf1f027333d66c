/*
 * Sets up the app at startup: it builds the shared resource dictionary of colors, styles and
 * converters, picks a size-specific style set, and shows a splash page. Static members hold the
 * session's client, zone and panel type, which the login check, cleanup and navigation methods
 * share. The login check restores a stored login into a fresh client and returns a status code.
 * Cleanup and the return to setup each use a flag so that a repeated call made while one is
 * already running returns at once. Lifecycle events pass sleep and resume on to the current
 * client.
 */
using Polly;
using Veltelio;
using static Veltelio.ProjectData;
using Veltelio.UnityWebService.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Syncfusion.XForms.ComboBox;

namespace JalreNor
{
    public partial class App : Application
    {
        /// <summary>
        /// Session client shared by every static method here; the login check replaces it, and
        /// CleanAppVars sets it to null.
        /// </summary>
        public static JalreNorClient Client;
        public static GetZoneDetailsResponse Zone;
        public static DateTime AppStartTime;
        /// <summary>
        /// Re-entry guards: each is set at the start of NavidateToLogin or CleanAppVars and cleared
        /// at the end, so a second call made meanwhile does nothing.
        /// </summary>
        public static bool IsExiting, IsCleaning;
        /// <summary>
        /// Chooses which lock page NavigateToLockPage opens.
        /// </summary>
        public static WallPanelType PanelType;
        /// <summary>
        /// Root resource dictionary, created in InitializeComponent and later given a merged
        /// size-specific style set.
        /// </summary>
        private ResourceDictionary dictionary;

        public App()
        {
            JalreNorClient.IsSleeping = false;
            //get start time
            AppStartTime = DateTime.Now;
            BackLog.AddBackLogInfo($"App Started: {AppStartTime:yyyy-MM-dd HH:mm:ss}");
            BackLog.AddBackLogInfo($"App Version: {Utils.AppVersion()}");

            //initialize the components
            InitializeComponent();

            //load app style
            LoadStyles();

            // Set only after the resources exist, so the splash page can resolve its style keys.
            MainPage = new SplashPage();
        }
        /// <summary>
        /// Builds the platform's services and hands each to DependencyService, where the app asks
        /// for them: a singleton as its one instance, any other service as a type made anew on each
        /// request.
        /// </summary>
        public static App Init(Action<IServiceCollection> addPlatformServices)
        {
            var services = new ServiceCollection();
            addPlatformServices(services);
            var provider = services.BuildServiceProvider();
            var registerSingleton = typeof(DependencyService).GetMethod(nameof(DependencyService.RegisterSingleton));
            // Picks the overload that takes both a service type and an implementation type,
            // because Register has more than one generic form.
            var register = typeof(DependencyService).GetMethods().First(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 2);
            foreach (var service in services)
            {
                if (service.Lifetime == ServiceLifetime.Singleton)
                {
                    // Singletons are built once by the provider and handed over as ready
                    // instances.
                    registerSingleton.MakeGenericMethod(service.ServiceType).Invoke(null, new[] { provider.GetService(service.ServiceType) });
                }
                else
                {
                    // Other lifetimes register only the type pair, so DependencyService makes the
                    // instance itself.
                    register.MakeGenericMethod(service.ServiceType, service.ImplementationType).Invoke(null, null);
                }
            }

            return new App();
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
        /// Gives the page the user sees: the top page of the navigation stack, found either as
        /// MainPage itself or as the Detail of a MasterDetailPage. Without a navigation page it
        /// returns MainPage, for example a MasterDetailPage whose Detail is a plain page.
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
            // Needs the dictionary created in InitializeComponent, which is why the constructor
            // calls that first; otherwise this line would throw.
            if (UIUtils.IsASmallDevice())
            {
                dictionary.MergedDictionaries.Add(SmallDevicesStyle.SharedInstance);
            }
            else
            {
                dictionary.MergedDictionaries.Add(GeneralDevicesStyle.SharedInstance);
            }
        }

        #region Resources

        /// <summary>
        /// Builds the app resources in code under string keys. The NavigationPage style is added
        /// without a key, so it acts as the implicit style for every NavigationPage. The gradient
        /// names are stored as strings, and the button-style converters return one of them.
        /// </summary>
        private void InitializeComponent()
        {
            dictionary = new ResourceDictionary();
            Resources = dictionary;

            // Colors
            var mainDarkBlueColor = Color.FromHex("#1D2242");
            var mainBlueColor = Color.FromHex("#0080D7");
            var accentGreenColor = Color.FromHex("#83DDCD");
            var accentGreenColorAlpha50 = Color.FromHex("#3283DDCD");
            var accentGreenColorSliderMax = Color.FromHex("#B3E3DA");
            var accentGreenColorAlpha38 = Color.FromHex("#2683DDCD");
            var accentGreenColor2 = Color.FromHex("#008179");
            var accentLightGreenColor = Color.FromHex("#CAE4D1");
            var accentOrangeColor = Color.FromHex("#C38800");
            var accentRedColor = Color.FromHex("#B53C40");
            var whiteTextColor = Color.FromHex("#ECECEC");
            var grayTextColor = Color.FromHex("#6D6D72");
            var grayTextColor2 = Color.FromHex("#D8D8D8");
            var grayTextColor3 = Color.FromHex("#F3F1E9");
            var grayTextColor3Alpha10 = Color.FromHex("#0AF3F1E9");
            var grayTextColor4 = Color.FromHex("#676767");
            var grayTextColor5 = Color.FromHex("#666666");
            var darkTextColor = Color.FromHex("#333333");
            var grayBackgroundColor = Color.FromHex("#F5F5F5");
            var grayBackgroundColor2 = Color.FromHex("#CCCCCC");
            var grayBackgroundColor3 = Color.FromHex("#C4C4C4");
            var grayBackgroundColor4 = Color.FromHex("#959595");
            var grayBackgroundColor5 = Color.FromHex("#F8F8F8");
            var unfocusedEntryColor = Color.FromHex("#75FFFFFF");
            var entryBackgroundColor = Color.FromHex("#0AFFFFFF");

            dictionary.Add("MainDarkBlueColor", mainDarkBlueColor);
            dictionary.Add("MainBlueColor", mainBlueColor);
            dictionary.Add("AccentGreenColor", accentGreenColor);
            dictionary.Add("AccentGreenColorAlpha50", accentGreenColorAlpha50);
            dictionary.Add("AccentGreenColorSliderMax", accentGreenColorSliderMax);
            dictionary.Add("AccentGreenColorAlpha38", accentGreenColorAlpha38);
            dictionary.Add("AccentGreenColor2", accentGreenColor2);
            dictionary.Add("AccentLightGreenColor", accentLightGreenColor);
            dictionary.Add("AccentOrangeColor", accentOrangeColor);
            dictionary.Add("AccentRedColor", accentRedColor);
            dictionary.Add("WhiteTextColor", whiteTextColor);
            dictionary.Add("GrayTextColor", grayTextColor);
            dictionary.Add("GrayTextColor2", grayTextColor2);
            dictionary.Add("GrayTextColor3", grayTextColor3);
            dictionary.Add("GrayTextColor3Alpha10", grayTextColor3Alpha10);
            dictionary.Add("GrayTextColor4", grayTextColor4);
            dictionary.Add("GrayTextColor5", grayTextColor5);
            dictionary.Add("DarkTextColor", darkTextColor);
            dictionary.Add("GrayBackgroundColor", grayBackgroundColor);
            dictionary.Add("GrayBackgroundColor2", grayBackgroundColor2);
            dictionary.Add("GrayBackgroundColor3", grayBackgroundColor3);
            dictionary.Add("GrayBackgroundColor4", grayBackgroundColor4);
            dictionary.Add("GrayBackgroundColor5", grayBackgroundColor5);
            dictionary.Add("UnfocusedEntryColor", unfocusedEntryColor);
            dictionary.Add("EntryBackgroundColor", entryBackgroundColor);

            // Platform specific values
            var buttonBackgroundColor = new OnPlatform<Color> { iOS = Color.LightGray };
            dictionary.Add("ButtonBackgroundColor", buttonBackgroundColor);
            var buttonTextColor = new OnPlatform<Color> { iOS = Color.Black };
            dictionary.Add("ButtonTextColor", buttonTextColor);

            var fontAwesomeLightString = new OnPlatform<string> { iOS = "FontAwesomeLight", Android = "FontAwesomeLight" };
            dictionary.Add("FontAwesomeLightString", fontAwesomeLightString);
            var fontAwesomeRegularString = new OnPlatform<string> { iOS = "FontAwesomeRegular", Android = "FontAwesomeRegular" };
            dictionary.Add("FontAwesomeRegularString", fontAwesomeRegularString);
            var fontAwesomeSolidString = new OnPlatform<string> { iOS = "FontAwesomeSolid", Android = "FontAwesomeSolid" };
            dictionary.Add("FontAwesomeSolidString", fontAwesomeSolidString);
            var fontFontelloEventsString = new OnPlatform<string> { iOS = "AlarmsAlerts", Android = "AlarmsAlerts" };
            dictionary.Add("FontFontelloEventsString", fontFontelloEventsString);

            var idiomString = new OnIdiom<string> { Tablet = "Tablet", Phone = "Phone" };
            dictionary.Add("IdiomString", idiomString);

            double h1TextSize = 64;
            double h3TextSize = 24;
            dictionary.Add("H1TextSize", h1TextSize);
            dictionary.Add("H3TextSize", h3TextSize);

            var noCapitalizationKeyboard = Keyboard.Create(KeyboardFlags.None);
            dictionary.Add("NoCapitalizationKeyboard", noCapitalizationKeyboard);

            var sliderThumb = new FontImageSource
            {
                Glyph = Icons.FACircle,
                FontFamily = fontAwesomeSolidString,
                Size = 32,
                Color = accentLightGreenColor
            };
            dictionary.Add("SliderThumb", sliderThumb);

            // Styles
            var buttonStyle = new Style(typeof(Button));
            buttonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = (Color)buttonBackgroundColor });
            buttonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = (Color)buttonTextColor });
            dictionary.Add("buttonStyle", buttonStyle);

            var navigationPageStyle = new Style(typeof(NavigationPage));
            navigationPageStyle.Setters.Add(new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = mainDarkBlueColor });
            navigationPageStyle.Setters.Add(new Setter { Property = NavigationPage.BarTextColorProperty, Value = Color.White });
            dictionary.Add(navigationPageStyle);

            var materialButtonStyle = new Style(typeof(Button));
            materialButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            materialButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = mainBlueColor });
            materialButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 78d });
            materialButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 2 });
            materialButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = h3TextSize });
            dictionary.Add("MaterialButtonStyle", materialButtonStyle);

            var materialEntryStyle = new Style(typeof(Entry));
            materialEntryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Black });
            materialEntryStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            materialEntryStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 45d });
            materialEntryStyle.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = grayTextColor });
            materialEntryStyle.Setters.Add(new Setter { Property = InputView.KeyboardProperty, Value = noCapitalizationKeyboard });
            dictionary.Add("MaterialEntryStyle", materialEntryStyle);

            var mediumLabelStyle = new Style(typeof(Label));
            mediumLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = grayTextColor3 });
            mediumLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
            mediumLabelStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.8 });
            dictionary.Add("MediumLabelStyle", mediumLabelStyle);

            var fontAwesomeLightButtonLabel = new Style(typeof(Label));
            fontAwesomeLightButtonLabel.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = (string)fontAwesomeLightString });
            fontAwesomeLightButtonLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = grayTextColor3 });
            fontAwesomeLightButtonLabel.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            fontAwesomeLightButtonLabel.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            fontAwesomeLightButtonLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            fontAwesomeLightButtonLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            fontAwesomeLightButtonLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 28d });
            dictionary.Add("FontAwesomeLightButtonLabel", fontAwesomeLightButtonLabel);

            var fontAwesomeLightSliderLabel = new Style(typeof(Label)) { BasedOn = fontAwesomeLightButtonLabel };
            fontAwesomeLightSliderLabel.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand });
            fontAwesomeLightSliderLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = grayBackgroundColor3 });
            fontAwesomeLightSliderLabel.Setters.Add(new Setter { Property = Label.TextProperty, Value = Icons.FAAngleRight });
            dictionary.Add("FontAwesomeLightSliderLabel", fontAwesomeLightSliderLabel);

            var buttonLabel = new Style(typeof(Label));
            buttonLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = h3TextSize });
            buttonLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = mainBlueColor });
            buttonLabel.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            dictionary.Add("ButtonLabel", buttonLabel);

            var sliderCommon = new Style(typeof(Slider));
            sliderCommon.Setters.Add(new Setter { Property = Slider.MaximumTrackColorProperty, Value = accentGreenColorAlpha50 });
            sliderCommon.Setters.Add(new Setter { Property = Slider.MinimumTrackColorProperty, Value = accentGreenColor });
            sliderCommon.Setters.Add(new Setter { Property = Slider.ThumbImageSourceProperty, Value = sliderThumb });
            dictionary.Add("SliderCommon", sliderCommon);

            var comboboxCustomize = new Style(typeof(SfComboBox));
            comboboxCustomize.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            comboboxCustomize.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 228d });
            comboboxCustomize.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 72d });
            comboboxCustomize.Setters.Add(new Setter { Property = VisualElement.MinimumHeightRequestProperty, Value = 72d });
            comboboxCustomize.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = grayTextColor3Alpha10 });
            comboboxCustomize.Setters.Add(new Setter { Property = SfComboBox.ShowBorderProperty, Value = false });
            comboboxCustomize.Setters.Add(new Setter { Property = SfComboBox.BorderColorProperty, Value = grayTextColor3 });
            comboboxCustomize.Setters.Add(new Setter { Property = SfComboBox.DropDownBackgroundColorProperty, Value = mainDarkBlueColor });
            comboboxCustomize.Setters.Add(new Setter { Property = SfComboBox.TextColorProperty, Value = grayTextColor3 });
            comboboxCustomize.Setters.Add(new Setter { Property = SfComboBox.TextSizeProperty, Value = 24d });
            comboboxCustomize.Setters.Add(new Setter { Property = SfComboBox.DropDownTextColorProperty, Value = grayTextColor3 });
            comboboxCustomize.Setters.Add(new Setter { Property = SfComboBox.SelectedDropDownItemColorProperty, Value = grayTextColor3Alpha10 });
            dictionary.Add("ComboboxCustomize", comboboxCustomize);

            // Gradients
            string greenSliderGradient = "linearGradientStyleWithCssGreenSlider";
            string transGradient = "radialGradientStyleWithCssTrans";
            string greenGradientOn = "linearGradientStyleWithCssGreenOn";
            string blueGradient = "radialGradientStyleWithCssBlue";
            string redGradient = "radialGradientStyleWithCssRed";
            string beigeGradient = "radialGradientStyleWithCssBeige";
            string lightGreenGradient = "radialGradientStyleWithCssLightGreen";
            string yellowGradient = "radialGradientStyleWithCssYellow";

            dictionary.Add("GreenSliderGradient", greenSliderGradient);
            dictionary.Add("TransGradient", transGradient);
            dictionary.Add("GreenGradientOn", greenGradientOn);
            dictionary.Add("BlueGradient", blueGradient);
            dictionary.Add("RedGradient", redGradient);
            dictionary.Add("BeigeGradient", beigeGradient);
            dictionary.Add("LightGreenGradient", lightGreenGradient);
            dictionary.Add("YellowGradient", yellowGradient);

            // Converters
            dictionary.Add("cnvInvert", new InverseBooleanConverter());
            dictionary.Add("cnvBoolToSaveSettingsIcon", new BoolToStringConverter { TrueValue = Icons.FASave, FalseValue = Icons.FASlidersV });
            dictionary.Add("cnvBoolToUpdateAppIcon", new BoolToStringConverter { TrueValue = Icons.FAExclamationTriangle, FalseValue = "" });
            dictionary.Add("cnvStringCase", new StringCaseConverter());
            dictionary.Add("cnvBoolToButtonStyle", new BoolToStringConverter { TrueValue = greenGradientOn, FalseValue = transGradient });
            dictionary.Add("cnvBoolToButtonStyleRed", new BoolToStringConverter { TrueValue = redGradient, FalseValue = transGradient });
            dictionary.Add("cnvBoolToButtonStyleBlue", new BoolToStringConverter { TrueValue = blueGradient, FalseValue = transGradient });
            dictionary.Add("cnvBoolToButtonStyleBeige", new BoolToStringConverter { TrueValue = beigeGradient, FalseValue = transGradient });
            dictionary.Add("cnvBoolToButtonStyleLightGreen", new BoolToStringConverter { TrueValue = lightGreenGradient, FalseValue = transGradient });
            dictionary.Add("cnvBoolToButtonStyleYellow", new BoolToStringConverter { TrueValue = yellowGradient, FalseValue = transGradient });
            dictionary.Add("cnvBoolToSwitchThumbColor", new BoolToColorConverter { TrueValue = accentGreenColor, FalseValue = grayBackgroundColor4 });
            dictionary.Add("cnvBoolToCleaningIcon", new BoolToObjectConverter { TrueValue = "cleaning.png", FalseValue = "cleaning_light.png" });
            dictionary.Add("cnvBoolToBiohazardIcon", new BoolToObjectConverter { TrueValue = "biohazard.png", FalseValue = "biohazard_light.png" });
            dictionary.Add("cnvBoolToDnDIcon", new BoolToObjectConverter { TrueValue = "do_not_disturb.png", FalseValue = "do_not_disturb_light.png" });
            dictionary.Add("cnvBoolToVisitIcon", new BoolToObjectConverter { TrueValue = "visitors.png", FalseValue = "visitors_light.png" });
        }

        #endregion

        public static async Task<int> IsUserLoggedInWithVeltelioClientsInitAsync()
        {
            // At most one stored login is read; none means the result stays 1.
            Login login = await DbHelper.Connection.Table<Login>().FirstOrDefaultAsync().ConfigureAwait(false);
            // Result code: 0 when logged in, the ApiException status code when the check fails
            // that way, and 1 for no login, a false check, or any other exception.
            int error = 1;
            if (login != null)
            {


                Token token = new Token(login.Hostname, login.Username, login.Id, login.Secret, login.Site,
                    login.ClientType);

                // The old client is unsubscribed before it is replaced, so that only the new one
                // stays subscribed.
                Client?.Unsubscribe();
                Client = new JalreNorClient(token);

                try
                {
                    // The retry policy repeats the login check; an exception that still escapes is
                    // handled below.
                    var isLogged = await RetryPolicyHelper.SetupRetryPolicy
                                   .ExecuteAsync(async () => await Client.CheckUserLoggedInAsync(login).ConfigureAwait(false))
                                   .ConfigureAwait(false);
                    if (isLogged)
                    {
                        // Saved app data is restored only after a confirmed login.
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
        /// isUnauthorised skips the server token deletion and the reset of stored tokens.
        /// isRehashCompleted keeps the stored Login row, also skips the token work, and returns to
        /// the splash page.
        /// </summary>
        public static async Task CleanAppVars(bool isUnauthorised, bool isRehashCompleted = false)
        {
            if (IsCleaning)
            {
                return;
            }

            IsCleaning = true;

            Client?.Unsubscribe();

            if (!isRehashCompleted)
            {
                try
                {
                    // Errors are swallowed so that the in-memory reset below still runs.
                    await DbHelper.Connection.DeleteAllAsync<Login>().ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }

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

            // Cleared after the token deletion above, which still needs the client.
            Client = null;
            Zone = null;
            AppData.Global.Clear();
            Utils.MediaService.StopPlaying();

            if (isRehashCompleted)
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // Avoids replacing a splash page that is already showing.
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

        public static void NavigateToLockPage()
        {
            Client?.Subscribe();
            // A panel type other than these three leaves MainPage unchanged.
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

        public static async Task NavidateToLogin(bool isUnauthorised = false)
        {
            if (IsExiting)
            {
                return;
            }

            IsExiting = true;

            // Passes isUnauthorised on, so CleanAppVars skips the stored-token reset; the block
            // below does it here instead.
            await CleanAppVars(isUnauthorised).ConfigureAwait(false);

            if (isUnauthorised)
            {
                await DbHelper.RefreshTokenStorage(string.Empty, string.Empty, string.Empty).ConfigureAwait(false);
            }
            
            Global.Project =null;
            Global.Token = null;
            // Page changes run on the main thread because this method may continue on a background
            // thread after ConfigureAwait(false).
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // Leaves the setup page as it is if it is already showing, and lets the screen
                // turn off again.
                if (Current.MainPage.GetType() != typeof(SetupPage))
                {
                    DeviceDisplay.KeepScreenOn = false;
                    NavigateToSetupPage();
                }
            });

            IsExiting = false;
        }

        public static X509Certificate2 GetCertificate(string fileName)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the certificate comes from an app asset, read whole into memory
                // because the constructor takes a byte array.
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
                // On iOS fileName is passed straight on as a path.
                return new X509Certificate2(fileName);
            }

            // Other platforms get no certificate.
            return null;
        }

        /// <summary>
        /// Starts analytics and crash reporting and registers the component license when the app
        /// starts.
        /// </summary>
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
            // Sleep and resume are passed to the client only while a session exists.
            Client?.Sleep();
        }

        protected override void OnResume()
        {
            Client?.Resume();
        }
    }

}
