/*
 * Controller object that exposes its single string value as the sunrise value.
 */
namespace Veltelio
{
    public class SunRise : ControllerObject
    {
        public SunRise(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public string Value()
        {
            // Returns null unless there is exactly one value and it is a string.
            if (Values?.Length == 1 && Values[0] is string)
            {
                return (string)Values[0];
            }
            return null;
        }
    }
}
