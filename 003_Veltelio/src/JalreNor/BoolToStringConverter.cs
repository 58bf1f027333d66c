/*
 * Fixes the value type of BoolToValueConverter to string and adds nothing else.
 */
namespace JalreNor
{
    public class BoolToStringConverter : BoolToValueConverter<string>
    {
    }
}
