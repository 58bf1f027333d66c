using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// Negates a bool both ways. A value that is not a bool counts as false, so it gives true.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool isTrue && isTrue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
