using System.Globalization;
using System.Resources;

namespace JalreNor
{
    /// <summary>
    /// The app's strings, read from Resources/AppResources.resx (embedded as
    /// JalreNor.Resources.AppResources.resources). Written by hand in the shape the resx designer
    /// generates, with a static property for each key the code names; {sp:Translate} reads the
    /// other keys through ResourceManager.
    /// </summary>
    public class AppResources
    {
        private static ResourceManager resourceManager;

        /// <summary>
        /// Created on first use.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("JalreNor.Resources.AppResources", typeof(AppResources).Assembly);
                }

                return resourceManager;
            }
        }

        /// <summary>
        /// Null uses the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string ActiveEvents => ResourceManager.GetString("ActiveEvents", Culture);

        public static string Airflow => ResourceManager.GetString("Airflow", Culture);

        public static string AllDays => ResourceManager.GetString("AllDays", Culture);

        public static string AllTime => ResourceManager.GetString("AllTime", Culture);

        public static string Away => ResourceManager.GetString("Away", Culture);

        public static string Blinds => ResourceManager.GetString("Blinds", Culture);

        public static string Cancel => ResourceManager.GetString("Cancel", Culture);

        public static string ChooseMyOwnServer => ResourceManager.GetString("ChooseMyOwnServer", Culture);

        public static string ChooseServerForUse => ResourceManager.GetString("ChooseServerForUse", Culture);

        public static string Cleaning => ResourceManager.GetString("Cleaning", Culture);

        public static string Day => ResourceManager.GetString("Day", Culture);

        public static string DoNotDisturb => ResourceManager.GetString("DoNotDisturb", Culture);

        public static string DoWantGuiForZone => ResourceManager.GetString("DoWantGuiForZone", Culture);

        public static string EnterWSUrl => ResourceManager.GetString("EnterWSUrl", Culture);

        public static string ErrorOccured => ResourceManager.GetString("ErrorOccured", Culture);

        public static string Evening => ResourceManager.GetString("Evening", Culture);

        public static string Fail => ResourceManager.GetString("Fail", Culture);

        public static string Friday => ResourceManager.GetString("Friday", Culture);

        public static string FullAir => ResourceManager.GetString("FullAir", Culture);

        public static string HCWC => ResourceManager.GetString("HCWC", Culture);

        public static string Heating => ResourceManager.GetString("Heating", Culture);

        public static string Inside => ResourceManager.GetString("Inside", Culture);

        public static string Light => ResourceManager.GetString("Light", Culture);

        public static string LoggingOut => ResourceManager.GetString("LoggingOut", Culture);

        public static string LoginFail => ResourceManager.GetString("LoginFail", Culture);

        public static string LoginFail500Text => ResourceManager.GetString("LoginFail500Text", Culture);

        public static string LoginFailUserPassText => ResourceManager.GetString("LoginFailUserPassText", Culture);

        public static string LogoutQuestion => ResourceManager.GetString("LogoutQuestion", Culture);

        public static string ManyServersFound => ResourceManager.GetString("ManyServersFound", Culture);

        public static string Monday => ResourceManager.GetString("Monday", Culture);

        public static string Night => ResourceManager.GetString("Night", Culture);

        public static string NightLight => ResourceManager.GetString("NightLight", Culture);

        public static string No => ResourceManager.GetString("No", Culture);

        public static string NoAir => ResourceManager.GetString("NoAir", Culture);

        public static string OK => ResourceManager.GetString("OK", Culture);

        public static string Outside => ResourceManager.GetString("Outside", Culture);

        public static string PanelCouldnotFindWebServer => ResourceManager.GetString("PanelCouldnotFindWebServer", Culture);

        public static string PanelNeverReceivedToken => ResourceManager.GetString("PanelNeverReceivedToken", Culture);

        public static string PanelNeverReceivedTokenText => ResourceManager.GetString("PanelNeverReceivedTokenText", Culture);

        public static string PanelReceivedTokenLoginFailed => ResourceManager.GetString("PanelReceivedTokenLoginFailed", Culture);

        public static string PanelReceivedTokenLoginFailedText => ResourceManager.GetString("PanelReceivedTokenLoginFailedText", Culture);

        public static string PastEvents => ResourceManager.GetString("PastEvents", Culture);

        public static string Reboot => ResourceManager.GetString("Reboot", Culture);

        public static string ResetNetwork => ResourceManager.GetString("ResetNetwork", Culture);

        public static string ResetToDefaults => ResourceManager.GetString("ResetToDefaults", Culture);

        public static string RoomSettings => ResourceManager.GetString("RoomSettings", Culture);

        public static string SSLFail => ResourceManager.GetString("SSLFail", Culture);

        public static string SSLFailText => ResourceManager.GetString("SSLFailText", Culture);

        public static string Saturday => ResourceManager.GetString("Saturday", Culture);

        public static string SaveLightSceneConfirm => ResourceManager.GetString("SaveLightSceneConfirm", Culture);

        public static string Sunday => ResourceManager.GetString("Sunday", Culture);

        public static string Thursday => ResourceManager.GetString("Thursday", Culture);

        public static string Tuesday => ResourceManager.GetString("Tuesday", Culture);

        public static string Vacant => ResourceManager.GetString("Vacant", Culture);

        public static string Visit => ResourceManager.GetString("Visit", Culture);

        public static string Wednesday => ResourceManager.GetString("Wednesday", Culture);

        public static string Weekend => ResourceManager.GetString("Weekend", Culture);

        public static string Yes => ResourceManager.GetString("Yes", Culture);
    }
}
