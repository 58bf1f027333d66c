using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    /// <summary>
    /// {sp:Translate Key} gives the AppResources string of that key, passed through Converter
    /// when one is set. An unknown key gives the key itself, so a missing string shows on screen.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// The resource key, for example "Brightness".
        /// </summary>
        public string Text { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return string.Empty;
            }

            var translation = AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;

            if (Converter == null)
            {
                return translation;
            }

            return Converter.Convert(translation, typeof(string), ConverterParameter,
                AppResources.Culture ?? CultureInfo.CurrentUICulture);
        }
    }
}
