/*
 * Wraps one Alarm for display. The constructor stores the alarm and then picks the icon glyph,
 * icon font, gradient, background color, font color and caption. These come from the alarm's
 * state, or from its type when no state is set. Icon and ModesText are computed from the alarm on
 * every read, so the Alarm setter raises change notices for them as well. The other properties are
 * plain settable values that notify only when the value actually changes.
 */
using Veltelio;
using System;
using System.Linq;
using Xamarin.Forms;

namespace JalreNor
{
    public class AlarmViewModel : ObservableObject
    {
        /// <summary>
        /// Backing field for Alarm. Only the constructor writes it, through the private setter, so
        /// the derived values are announced once at creation.
        /// </summary>
        private Alarm _alarm;

        public Alarm Alarm
        {
            get => _alarm;
            private set
            {
                // Equals(object, object) accepts null on either side. Assigning the same alarm
                // again raises no notifications.
                if (Equals(_alarm, value))
                {
                    return;
                }
                _alarm = value;

                // Icon and ModesText have no backing fields and read straight from the alarm, so
                // bindings must be told to re-read them whenever the alarm changes.
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(ModesText));
                OnPropertyChanged();
            }
        }

        private bool _isFirst;

        public bool IsFirst
        {
            get => _isFirst;
            set
            {
                if (_isFirst == value)
                {
                    return;
                }
                _isFirst = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The glyph is looked up only by the alarm type code; the other three lookup arguments are
        /// passed as null. Reading it requires Alarm to be non-null.
        /// </summary>
        public char Icon => Utils.GetIcons(Alarm.HealthcareAlarmTypeCode, null, null, null).Icon;

        private Color _color;

        public Color Color
        {
            get => _color;
            set
            {
                if (_color == value)
                {
                    return;
                }
                _color = value;
                OnPropertyChanged();
            }
        }

        private Color _fontColor;

        public Color FontColor
        {
            get => _fontColor;
            set
            {
                if (_fontColor == value)
                {
                    return;
                }
                _fontColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds one line per active condition from the first ConditionCount entries of
        /// AlarmValidModes, in enumeration order. A mode whose Status is Day or later in the enum
        /// gets its localized name and ", " before the time text; earlier statuses show only the
        /// time text. For example, with ConditionCount 2 and three entries, the third entry is
        /// ignored and the result has two lines joined by Environment.NewLine.
        /// </summary>
        public string ModesText =>
            string.Join(Environment.NewLine,
                Alarm.AlarmValidModes.Take(Alarm.ConditionCount).Select(m =>
                    (m.Value.Status >= AlarmValidModeTypes.Day ?
                        Utils.GetLocalizedAlarmMode(m.Value.Status) + ", "
                        : string.Empty) + GetTimerString(m.Value)).ToArray());

        /// <summary>
        /// Visual fields filled by SetAlarmDesign. They stay null if the alarm has a status that
        /// none of its cases handles.
        /// </summary>
        private string _alarmImageString;
        private string _alarmImageFontString;
        private string _alarmText;
        private string _alarmGradient;

        public string AlarmImageString
        {
            get { return _alarmImageString; }
            set
            {
                if (string.Equals(_alarmImageString, value))
                {
                    return;
                }

                _alarmImageString = value;
                OnPropertyChanged();
            }
        }

        public string AlarmImageFontString
        {
            get { return _alarmImageFontString; }
            set
            {
                if (string.Equals(_alarmImageFontString, value))
                {
                    return;
                }

                _alarmImageFontString = value;
                OnPropertyChanged();
            }
        }

        public string AlarmText
        {
            get { return _alarmText; }
            set
            {
                if (string.Equals(_alarmText, value))
                {
                    return;
                }

                _alarmText = value;
                OnPropertyChanged();
            }
        }
        public string AlarmGradient
        {
            get { return _alarmGradient; }
            set
            {
                if (string.Equals(_alarmGradient, value))
                {
                    return;
                }

                _alarmGradient = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SetAlarmDesign reads Alarm.Status immediately, so the alarm passed in must not be null.
        /// </summary>
        public AlarmViewModel(Alarm alarm)
        {
            Alarm = alarm;
            SetAlarmDesign();
        }

        private string GetTimerString(AlarmValidMode alarmValidMode)
        {
            // A null mode, a null time or a disabled time all mean the mode applies around the
            // clock.
            if (alarmValidMode?.AlarmValidTime?.Enabled != true)
            {
                return AppResources.AllTime;
            }

            // Returns the property dictionary for the start (true) or end (false) of the window,
            // or null. "weekday" is read only from the start dictionary, "minutes" from both.
            var startDic = alarmValidMode?.GetAlarmValidTimeProperties(true);
            var endDic = alarmValidMode?.GetAlarmValidTimeProperties(false);

            var text = string.Empty;

            if (startDic != null)
            {
                // Named cases need exact flag equality. All seven days gives AllDays, and exactly
                // Sunday plus Saturday gives Weekend. Any other set, such as Monday|Friday, lists
                // each set flag's localized name joined by ", ", so Saturday alone shows one name
                // rather than Weekend.
                var weekday = (WeekDays)startDic["weekday"];

                if (weekday == (WeekDays.Sunday | WeekDays.Monday | WeekDays.Tuesday | WeekDays.Wednesday | WeekDays.Thursday | WeekDays.Friday | WeekDays.Saturday))
                {
                    text = AppResources.AllDays;
                }
                else if (weekday == (WeekDays.Sunday | WeekDays.Saturday))
                {
                    text = AppResources.Weekend;
                }
                else
                {
                    text = string.Join(", ", Utils.GetFlags(weekday).Select(f => Utils.GetLocalizedWeekday(f)));
                }

                text = $"{text} {Utils.GetTimeFromMinutesFromMidnight(startDic["minutes"])}";
            }

            // If the start dictionary is null but the end one is not, the text begins with " - "
            // and holds only the end time.
            if (endDic != null)
            {
                text = $"{text} - {Utils.GetTimeFromMinutesFromMidnight(endDic["minutes"])}";
            }

            return text;
        }

        /// <summary>
        /// Caption and font color are reset first, because the branches below set them only for
        /// some states.
        /// </summary>
        private void SetAlarmDesign()
        {
            var status = Alarm.Status;
            AlarmText = string.Empty;

            var isEpilepsy = Alarm.HealthcareAlarmTypeCode == Veltelio.UnityWebService.Client.AlarmTypeCodes.EpilepsyAlarm;
            FontColor = Color.White;

            // With a status, the state decides the look. A status matching none of the four cases
            // leaves image, font, gradient and color at their previous values.
            if (status != null)
            {
                switch (status)
                {
                    case Veltelio.UnityWebService.Client.AlarmStateCodes.Present:
                        AlarmImageString = Icons.FOPresent;
                        AlarmImageFontString = UIUtils.FontFontelloEventsString;
                        AlarmGradient = UIUtils.GreenGradientOn;

                        Color = AlarmColors.Green;
                        break;

                    case Veltelio.UnityWebService.Client.AlarmStateCodes.EmergencyCall:

                        AlarmImageString = Icons.FOEmergency;
                        AlarmImageFontString = UIUtils.FontFontelloEventsString;
                        AlarmGradient = UIUtils.RedGradient;

                        Color = AlarmColors.Red;
                        break;

                    case Veltelio.UnityWebService.Client.AlarmStateCodes.Assistance:
                        AlarmImageString = Icons.FAExclamation;
                        AlarmImageFontString = UIUtils.FontAwesomeLightString;
                        AlarmGradient = UIUtils.BlueGradient;

                        Color = AlarmColors.Blue;
                        break;

                    case Veltelio.UnityWebService.Client.AlarmStateCodes.AlarmCall:

                        AlarmImageString = Icons.FOSocialCare;
                        AlarmImageFontString = UIUtils.FontFontelloEventsString;
                        AlarmGradient = UIUtils.YellowGradient;

                        Color = AlarmColors.Yellow;
                        // Black text goes on the yellow background; the other states keep the
                        // white set above.
                        FontColor = Color.Black;
                        break;
                }
            }
            else
            {
                // Without a status the look depends on the panel. An outside panel shows the
                // social-care glyph and no caption; any other panel shows the alarm type glyph and
                // the alarm's friendly name.
                if (App.PanelType == Veltelio.UnityWebService.Client.WallPanelType.Outside)
                {
                    /* Fall down for outside panel */
                    AlarmImageString = Icons.FOSocialCare;
                    AlarmImageFontString = UIUtils.FontFontelloEventsString;
                }
                else
                {
                    AlarmImageString = Icon.ToString();
                    AlarmImageFontString = UIUtils.FontFontelloEventsString;
                    AlarmText = Alarm.FriendlyName;
                }

                // Epilepsy alarms use red with white text and all other types yellow with black
                // text, whatever the panel type.
                AlarmGradient = isEpilepsy ? UIUtils.RedGradient : UIUtils.YellowGradient;

                Color = (isEpilepsy ? AlarmColors.Red : AlarmColors.Yellow);
                FontColor = isEpilepsy ? Color.White : Color.Black;
            }
        }
    }
}
