using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// Turns a bool into TrueValue or FalseValue. Anything that is not true, null included, gives
    /// FalseValue.
    /// </summary>
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isTrue && isTrue ? TrueValue : FalseValue;
        }

        /// <summary>
        /// True only for a value equal to TrueValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(TrueValue);
        }
    }
}
