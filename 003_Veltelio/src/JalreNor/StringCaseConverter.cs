using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// With the parameter "u" the text is upper-cased in the given culture; any other parameter
    /// leaves it as it is.
    /// </summary>
    public class StringCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null)
            {
                return value;
            }

            if (string.Equals(parameter as string, "u", StringComparison.OrdinalIgnoreCase))
            {
                return text.ToUpper(culture ?? CultureInfo.CurrentCulture);
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
