namespace JalreNor
{
    /// <summary>
    /// The values are handed to the target as they are; a file name string given to an ImageSource
    /// property is turned into a file image source by the binding.
    /// </summary>
    public class BoolToObjectConverter : BoolToValueConverter<object>
    {
    }
}
