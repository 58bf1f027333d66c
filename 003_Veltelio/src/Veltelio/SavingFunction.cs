/*
 * Controller object adding nothing to its base, alongside a disabled/enabled state enum.
 */
namespace Veltelio
{
	public enum SavingFunctionState
	{
		Disabled = 0,
		Enabled = 1
	}

	public class SavingFunction : ControllerObject
    {
        public SavingFunction(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }
    }
}
