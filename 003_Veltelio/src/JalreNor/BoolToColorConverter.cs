/*
 * Closes the generic BoolToValueConverter over Xamarin.Forms Color, adding no members.
 */
using Xamarin.Forms;

namespace JalreNor
{
    public class BoolToColorConverter : BoolToValueConverter<Color>
    {
        public BoolToColorConverter() { }
    }
}
