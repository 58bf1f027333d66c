/*
 * Gathers app-wide helpers: cached platform services from the dependency service,
 * platform-dependent folder and version values, flag-enum expansion with localized weekday and
 * alarm-mode names, time formatting, a randomized check period, and the mapping from an alarm's
 * type and state to two icon characters. GetFlags and the localizers work as a pair: one splits a
 * flags value into its defined members, and the other turns each member into display text. The
 * only state is the three cached service references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veltelio;
using Xamarin.Essentials;
using Xamarin.Forms;
using UnityWebService = Veltelio.UnityWebService;

namespace JalreNor
{
    public static class Utils
    {
        /// <summary>
        /// Each service getter resolves its interface on first read and keeps the result. A null
        /// result is not cached, so the lookup is repeated on later reads until an implementation
        /// is found.
        /// </summary>
        private static INativeService _currentNativeClient;
        public static INativeService NativeService
        {
            get
            {
                if (_currentNativeClient == null)
                {
                    // Get uses its default fetch target here, so the registered shared instance is
                    // returned, unlike the NewInstance request in UIUtils.GetYesNoDialog.
                    _currentNativeClient = DependencyService.Get<INativeService>();
                }

                return _currentNativeClient;
            }
        }
        private static IMedia _currentMediaService;
        public static IMedia MediaService
        {
            get
            {
                if (_currentMediaService == null)
                {
                    _currentMediaService = DependencyService.Get<IMedia>();
                }

                return _currentMediaService;
            }
        }
        private static IBaseUrl _currentBaseUrlService;
        public static IBaseUrl BaseUrl
        {
            get
            {
                if (_currentBaseUrlService == null)
                {
                    _currentBaseUrlService = DependencyService.Get<IBaseUrl>();
                }

                return _currentBaseUrlService;
            }
        }

        /// <summary>
        /// Get the specialh older based on the platformm;
        /// iOS does not have access to the documents so only Resource folder can be used
        /// while on Android Documents folder can be used.
        /// The variable should not be used for operations involving creation or writing of files
        /// because that operations are absent on iphones
        /// </summary>
        public static Environment.SpecialFolder SpecialFolder
        {
            get
            {
                // Any platform other than Android, not only iOS, gets Resources.
                if (Device.RuntimePlatform == Device.Android)
                {
                    return Environment.SpecialFolder.MyDocuments;
                }
                else
                {
                    return Environment.SpecialFolder.Resources;
                }
            }
        }

        public static string AppVersion()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Platforms other than Android return AppInfo.BuildString instead, so
                // AppShortVersion trims a different string on each platform.
                return AppInfo.VersionString;
            }
            else
            {
                return AppInfo.BuildString;
            }
        }

        public static string AppShortVersion()
        {
            string version = AppVersion();
            // This drops the last dot-separated segment, so "1.4.2" becomes "1.4". A version
            // with no dot, such as a plain build number, is returned as it is.
            int lastIndex = version.LastIndexOf(".");
            return lastIndex < 0 ? version : version.Substring(0, lastIndex);
        }

        public static IEnumerable<Enum> GetFlags(Enum input)
        {
            // Enum.GetValues lists every defined member, and HasFlag is true when all of that
            // member's bits are set in input. A zero-valued member therefore always matches, and a
            // defined combination is returned alongside its parts. With A=1, B=2 and AB=3, an
            // input of 3 yields A, B and AB.
            foreach (Enum value in Enum.GetValues(input.GetType()))
                if (input.HasFlag(value))
                    yield return value;
        }

        public static string GetLocalizedWeekday(Enum input)
        {
            // The result starts empty, so unmatched input returns an empty string rather than
            // null.
            var result = string.Empty;
            // A non-WeekDays input, or a value with no case such as a combination of days, gives
            // an empty string. Pass single members, as GetFlags yields them.
            if (input is WeekDays weekDay)
            {
                switch (weekDay)
                {
                    case WeekDays.Monday:
                        result = AppResources.Monday;
                        break;
                    case WeekDays.Tuesday:
                        result = AppResources.Tuesday;
                        break;
                    case WeekDays.Wednesday:
                        result = AppResources.Wednesday;
                        break;
                    case WeekDays.Thursday:
                        result = AppResources.Thursday;
                        break;
                    case WeekDays.Friday:
                        result = AppResources.Friday;
                        break;
                    case WeekDays.Saturday:
                        result = AppResources.Saturday;
                        break;
                    case WeekDays.Sunday:
                        result = AppResources.Sunday;
                        break;
                }
            }
            return result;
        }

        public static string GetLocalizedAlarmMode(Enum input)
        {
            var mode = string.Empty;
            // The same rule as for weekdays applies: a non-AlarmValidModeTypes input or an
            // unmatched value gives an empty string.
            if (input is AlarmValidModeTypes validMode)
            {
                switch (validMode)
                {
                    case AlarmValidModeTypes.Away:
                        mode = AppResources.Away;
                        break;
                    case AlarmValidModeTypes.Day:
                        mode = AppResources.Day;
                        break;
                    case AlarmValidModeTypes.Evening:
                        mode = AppResources.Evening;
                        break;
                    case AlarmValidModeTypes.Night:
                        mode = AppResources.Night;
                        break;
                    case AlarmValidModeTypes.Vacant:
                        mode = AppResources.Vacant;
                        break;
                }
            }
            return mode;
        }

        /// <summary>
        /// Gets the string representation of an hour from minutes
        /// </summary>
        /// <param name="minutesFromMidnight">Minutes from midnight</param>
        /// <returns>Ex: 04:30</returns>
        public static string GetTimeFromMinutesFromMidnight(int minutesFromMidnight)
        {
            // Integer division gives the whole hours and the remainder gives the minutes, so 270
            // becomes 4 and 30, shown as 04:30. There is no wrap past midnight, so 1500 gives
            // 25:00.
            var hour = (minutesFromMidnight / 60).ToString("00");
            var minutes = (minutesFromMidnight % 60).ToString("00");
            return $"{hour}:{minutes}"; // Ex: 04:30
        }
        
        /// <summary>
        /// Returns a random timespan in the 3h ± 1.5h window.
        /// </summary>
        public static TimeSpan GetDeviceConfigCheckPeriod()
        {
            // NextDouble is in [0, 1), so the result runs from 3 - 1.5 = 1.5 hours up to, but not
            // including, 4.5 hours. A draw of 0.5 gives exactly 3 hours.
            return TimeSpan.FromHours((3.0 + (new Random().NextDouble() * 3.0)) + (-1.5)); //between 1.5 and 4.5 hours
        }

        /// <summary>
        /// Get icons to be shown for an alarm
        /// </summary>
        public static AlarmIcons GetIcons(
            UnityWebService.Client.AlarmTypeCodes type, 
            DateTime? acceptedTimeUtc,
            UnityWebService.Client.AlarmStateCodes? status,
            UnityWebService.Client.AlarmEntryAssignmentDto assignments)
        {
            // The type picks the main glyph, assignment and acceptance pick the state glyph, and a
            // known status may then replace either. Later steps override earlier ones, so the
            // order of these steps sets the precedence.
            var icons = new AlarmIcons();

            // The switch is over the web service client's type codes. A code with no case here
            // falls to the default glyph.
            switch (type)
            {
                case UnityWebService.Client.AlarmTypeCodes.FixedSocialCareAlarm:
                    // Entries taken from Icons use [0] to turn a one-character string into the
                    // char that Icon holds; the other cases use char literals directly.
                    icons.Icon = Icons.FOSocialCare[0];
                    break;
                case UnityWebService.Client.AlarmTypeCodes.FixedAssaultAlarm:
                    icons.Icon = '\uE81A';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.MobileAssaultAlarm:
                    icons.Icon = '\uE802';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.WanderingAlarm:
                    icons.Icon = '\uE80B';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.OutOfBedAlarm:
                    icons.Icon = Icons.FOOutOfBed[0];
                    break;
                case UnityWebService.Client.AlarmTypeCodes.FireAlarm:
                    icons.Icon = '\uE807';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.SoundLevelAlarm:
                    icons.Icon = '\uE812';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.EpilepsyAlarm:
                    icons.Icon = Icons.FOEpilepsy[0];
                    break;
                case UnityWebService.Client.AlarmTypeCodes.LowFoodIntakeAlarm:
                    icons.Icon = '\uE816';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.PronePositionAlarm:
                    icons.Icon = Icons.FOFall[0];
                    break;
                case UnityWebService.Client.AlarmTypeCodes.IncontinenceAlarm:
                    icons.Icon = '\uE834';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.NotBackInBedAlarm:
                    icons.Icon = '\uE80F';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.StoveGuardAlarm:
                    icons.Icon = '\uE823';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.WaterLeakageAlarm:
                    icons.Icon = '\uE817';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.LowTemperatureAlarm:
                    icons.Icon = '\uE82C';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.HighTemperatureAlarm:
                    icons.Icon = '\uE810';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.Obsolete5:
                    icons.Icon = '\uE809';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.MobileSocialCareAlarm:
                    icons.Icon = '\uE82E';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.GpsTrackingAlarm:
                    icons.Icon = Icons.FOBell[0];
                    break;
                case UnityWebService.Client.AlarmTypeCodes.NotClosedAlarm:
                    // This literal equals the value of Icons.FASnowFlake, which sits among the FA
                    // entries rather than the FO ones most other cases use.
                    icons.Icon = '\uF2DC';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.NotOutOfBedAlarm:
                    icons.Icon = '\uE824';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.InactivityAlarm:
                    icons.Icon = '\uE822';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.MedicineNotTakenAlarm:
                    icons.Icon = '\uE83D';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.MedicinesNotTakenAlarm:
                    icons.Icon = '\uE835';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.MedicineSoonEmptyAlarm:
                    icons.Icon = '\uE83E';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.MedicineEmptyAlarm:
                    icons.Icon = '\uE833';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.UprightInBedAlarm:
                    icons.Icon = '\uE83B';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.ActivityAlarm:
                    icons.Icon = '\uE832';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.PersonEntersRoomAlarm:
                    icons.Icon = '\uE838';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.OutOfChairAlarm:
                    icons.Icon = '\uE837';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.TooLongGoneAlarm:
                    icons.Icon = '\uE83A';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.AbsenceAlarm:
                    icons.Icon = '\uE831';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.RespirationRateAlarm:
                    icons.Icon = '\uE84A';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.OxygenSaturationAlarm:
                    icons.Icon = '\uE84D';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.OutOfRoomAlarm:
                    icons.Icon = '\uE839';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.OfflineAlert:
                    icons.Icon = '\uE801';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.BatteryLowAlert:
                    icons.Icon = '\uE836';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.CriticallyLowBatteryAlert:
                    icons.Icon = '\uE81B';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.BatteryFailureAlert:
                    icons.Icon = '\uE81C';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.JammedAlert:
                    icons.Icon = '\uE825';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.PowerFailureAlert:
                    icons.Icon = '\uE81D';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.TamperAlert:
                    icons.Icon = '\uE800';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.LoggedOutAlert:
                    icons.Icon = '\uA09A';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.LowEnergyAlert:
                    icons.Icon = '\uE829';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.HighEnergyAlert:
                    icons.Icon = '\uE82A';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.LowSignalAlert:
                    icons.Icon = '\uE81F';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.MaintenanceNeededAlert:
                    icons.Icon = '\uA01A';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.LoadErrorAlert:
                    icons.Icon = '\uE811';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.PowerOverloadAlert:
                    icons.Icon = '\uE82B';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.OutdatedSoftwareAlert:
                    icons.Icon = '\uE846';
                    break;
                case UnityWebService.Client.AlarmTypeCodes.PowerOffAlert:
                    icons.Icon = '\uE88B';
                    break;
                // MalfunctionAlert and ConfigurationAlert fall through to one shared glyph.
                case UnityWebService.Client.AlarmTypeCodes.MalfunctionAlert:
                case UnityWebService.Client.AlarmTypeCodes.ConfigurationAlert:
                    icons.Icon = '\uE819';
                    break;
                default:
                    // Unlisted types get the same literal as the default state icon set below.
                    icons.Icon = '\uE808';
                    break;
            }

            // Set default state icon
            icons.StateIcon = '\uE808';

            // Check if it was assigned
            if (assignments != null)
            {
                // A non-null assignment object is enough; its contents are not read.
                icons.StateIcon = '\uE82D';
            }

            // Check if it was accepted
            if(acceptedTimeUtc != null)
            {
                // Acceptance is checked after assignment, so an alarm that is both assigned and
                // accepted ends with the accepted glyph.
                icons.StateIcon = '\uE80A';
            }

            // Check if (the case) it was Checked Undone or Presence
            if (status != null)
            {
                switch(status)
                {
                    case UnityWebService.Client.AlarmStateCodes.AlarmCall:
                        // This is the same literal as the Obsolete5 type case, so the two show one
                        // glyph.
                        icons.Icon = '\uE809';
                        break;
                    case UnityWebService.Client.AlarmStateCodes.Present:
                        icons.Icon = Icons.FOPresent[0];
                        icons.StateIcon = '\uE82F';
                        break;
                    case UnityWebService.Client.AlarmStateCodes.Assistance:
                        icons.Icon = '\uE803';
                        break;
                    case UnityWebService.Client.AlarmStateCodes.EmergencyCall:
                        icons.Icon = Icons.FOEmergency[0];
                        break;
                }
            }

            // Each call builds its own AlarmIcons, so results are not shared between alarms.
            return icons;
        }
    }
}
