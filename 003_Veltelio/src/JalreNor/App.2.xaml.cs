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
        private ResourceDictionary dictionary;

        #region Constructor
        /// <summary>
        /// Resources must exist before OnInit builds pages that look up these keys.
        /// </summary>
        public App()
        {
            InitializeComponent();
            OnInit();
        }

        #endregion

        #region Resources

        /// <summary>
        /// Keys added here are looked up by name, so renaming one needs the same change wherever it
        /// is used. Adding a key twice throws.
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

        #region Methods

        private void OnInit()
        {

            try
            {
                // On iOS the database goes in the Library folder beside Documents; other platforms
                // use LocalApplicationData. The path must be set before BasePathDatabase and the
                // table checks below use it.
                DataBaseJalreNor.DatabasePath = Device.RuntimePlatform == Device.iOS ? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "..", "Library") : System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                DataBaseJalreNor.BasePathDatabase();

                // Each table is created only when missing, so an existing local database keeps its
                // rows on every start.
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
                    // Settings are loaded before InitialPage because its branch depends on
                    // ModeSelected and the version being set.
                    UserConfigs.LoadUserConfigFromFile();

                    // Get current version from this device
                    JalreNorSupport.JalreNorVersion = VersionTracking.CurrentBuild;

                    //Get device UUID
                    JalreNorSupport.UUID = DeviceInfo.Model;

                    //Make Folder to Logs Debug
                    CreateLogsFolder();

                    //Setup first screen
                    InitialPage();

                    // Thread.Sleep blocks the calling thread for a second, and HasNetwork below
                    // can block it longer; this runs from the App constructor.
                    Thread.Sleep(1000);
                    HasNetwork();

                    if (JalreNorSupport.ModeSelected == "Dev")
                    {
                        JalreNorSupport.Log("JalreNor", "Mode: Dev -----------------------------" + "URL da AWS: " + JalreNorSupport.URLServerAddress, true);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure after the config load is only logged, so the app can start with
                    // no MainPage assigned.
                    JalreNorSupport.Log("JalreNor", "Message: " + ex.Message + " -- Inner: " + ex.InnerException + " -- " + ex.StackTrace, true);
                }
            }
            catch (Exception ex)
            {
                JalreNorSupport.Log("JalreNor", "ERRO " + ex.Message, true);
            }
        }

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

        /// <summary>
        /// Every branch ends in StartMainPage; the login only decides what gets logged.
        /// </summary>
        public void InitialPage()
        {
            try
            {
                // The server check runs only with internet access, a known build and a selected
                // mode; otherwise the app opens offline.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && JalreNorSupport.JalreNorVersion != null && JalreNorSupport.ModeSelected != null)
                {
                    var accessToken = new Models.Authentication.AccessToken();

                    // The login repeats with no delay or limit until a RequestId comes back, so a
                    // server that never answers keeps this thread here.
                    while (accessToken?.RequestId == null)
                    {
                        // Validate update server
                        accessToken = Task.Run(CurrentUserAPI.LoginAsync).Result;
                    }

                    // A version mismatch is only logged; the same main page opens as when the
                    // versions match.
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
                    
                    // A missing mode with a known build clears the server address, so the main
                    // page opens for the user to pick a mode.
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
                JalreNorSupport.Log("JalreNor", "Erro InitialPage: " + ex.Message);
            }
        }

        public void StartMainPage()
        {
            try
            {
                // With no mode chosen, alarm sound starts silenced on the root page.
                if (JalreNorSupport.ModeSelected == null)
                {
                    MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.FromHex("#083049"),
                        BarTextColor = Color.White
                    };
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
        /// Calls itself every 2.5 s until internet is present, so a long outage deepens the stack
        /// and blocks the caller.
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
                    Thread.Sleep(2500);
                    HasNetwork();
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
