using System.Globalization;
using System.Text;

namespace Veltelio.Util
{
    /// <summary>
    /// Designed to be shorter replacements for explicitly defining culture in common string functions (ToString and string.Format)
    /// </summary>
    public static class Translation
    {
        public static Encoding VeltelioEncoding;
        public static CultureInfo VeltelioCulture;
        static Translation()
        {
            // Code page 1252 is not built into .NET Standard by default; a provider may need
            // registering or this static constructor throws.
            VeltelioEncoding = Encoding.GetEncoding(1252);
            VeltelioCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // Invariant culture copied, with currency grouping removed so currency amounts print
            // without thousands separators.
            VeltelioCulture.NumberFormat.CurrencyGroupSizes = new int[1];
            VeltelioCulture.NumberFormat.CurrencyGroupSeparator = string.Empty;
        }
        public static string VeltelioFormat(string format, params object[] args) {
            // With no arguments the format text is returned as it is, so braces in it are not
            // parsed.
            if (args.Length == 0) { return format; }
            return string.Format(VeltelioCulture, format, args);
        }
    }
}
