/*
 * Holds a temperature as ready-made text for binding, raising a change event only when the text
 * actually changes.
 */
using System;

namespace JalreNor
{
    public class TemperatureViewModel : ObservableObject
    {
        #region Properties

        private string _temperatureString;
        public string TemperatureString
        {
            get
            {
                return _temperatureString;
            }
            set
            {
                // Ordinal comparison: two nulls count as equal, and strings that differ only in
                // case still raise an event.
                if (string.Equals(_temperatureString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _temperatureString = value;
                OnPropertyChanged("TemperatureString");
            }
        }

        #endregion

        #region Setup

        public TemperatureViewModel()
        {
        }

        #endregion
    }
}
