using System.Globalization;
using System.Threading;
using JalreNor.Droid;
using Java.Util;
using Xamarin.Forms;

namespace JalreNor.Droid
{
    public class LocalizeImplementation : ILocalize
    {
        /// <summary>
        /// Changes only the calling thread; other threads keep their culture.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        /// <summary>
        /// Falls back in three steps: the mapped tag, then the language alone, then "en". Never
        /// returns null.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = "en";
            Locale locale = Locale.Default;
            // A Java locale such as "en_US" becomes "en-US" before the mapping.
            netLanguage = AndroidToDotnetLanguage(locale.ToString().Replace("_", "-"));

            CultureInfo ci = null;
            try
            {
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                // Android locale not valid .NET culture (eg. "en-ES" : English in Spain) 
                // fallback to first characters, in this case "en"
                try
                {
#pragma warning disable CA1416
                    var fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
#pragma warning restore CA1416
                    ci = new CultureInfo(fallback);
                }
                catch (CultureNotFoundException)
                {
                    ci = new CultureInfo("en"); // final fallback        
                }
            }
            return ci;
        }

        /// <summary>
        /// Maps the listed Android tags that .NET rejects or names differently. All other tags pass
        /// through unchanged.
        /// </summary>
        string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;            
            //certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {                
                case "ms-BN":        // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":        // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":        // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":        // "Indonesian (Indonesia)" has different code in  .NET 
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":        // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
            }
            return netLanguage;
        }

        /// <summary>
        /// Keeps only the language part. "gsw" becomes "de-CH".
        /// </summary>
        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually)
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH";   // equivalent to German (Switzerland) for this app
                    break;
            }
            return netLanguage;
        }
    }
}
