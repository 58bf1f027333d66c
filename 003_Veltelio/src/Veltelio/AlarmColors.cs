/*
 * Holds a fixed palette of colors as shared static fields, plus three per-value fields for
 * background, text and border, so each AlarmColors value carries its own trio chosen from the
 * palette or elsewhere.
 */
using System.Drawing;

namespace Veltelio
{
    public struct AlarmColors
    {
        public static readonly Color White = Color.FromArgb(245, 245, 245);

        public static readonly Color LightGrey = Color.FromArgb(153, 153, 153);

        public static readonly Color Green = Color.FromArgb(0, 129, 121);

        public static readonly Color DarkGrey = Color.FromArgb(85, 85, 85);

        public static readonly Color Yellow = Color.FromArgb(251, 173, 23);

        public static readonly Color Blue = Color.FromArgb(0, 128, 215);

        public static readonly Color Red = Color.FromArgb(237, 33, 36);

        /// <summary>
        /// The struct has no constructor, so these three fields stay at default(Color), which is
        /// Color.Empty, until assigned.
        /// </summary>
        public Color BackgroundColor;

        public Color TextColor;

        public Color BorderColor;
    }
}
