using System.Windows.Input;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// Marks a view for long presses. The platform effect registered as "JalreNor.LongPressedEffect"
    /// runs the attached Command when the view is held; without one the effect does nothing.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

        public LongPressedEffect() : base("JalreNor.LongPressedEffect")
        {
        }

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }
    }
}
