/*
 * Holds the program's text encoding (code page 1252) and an invariant-based culture with currency
 * digit grouping disabled.
 */
using System;
using System.Globalization;
using System.Text;

namespace Veltelio.Util
{
    public static class Translation
    {
        public static Encoding VeltelioEncoding = Encoding.GetEncoding(1252);
        public static CultureInfo VeltelioCulture;

        static Translation()
        {
            VeltelioCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            VeltelioCulture.NumberFormat.CurrencyGroupSizes = new[] { 0 };
            VeltelioCulture.NumberFormat.CurrencyGroupSeparator = String.Empty;
        }

        public static string VeltelioFormat(string format, params object[] args)
        {
            // With no arguments the format string is returned unchanged, so braces are never
            // interpreted.
            return args.Length==0 ? format : String.Format(VeltelioCulture, format, args: args);
        }
    }
}
