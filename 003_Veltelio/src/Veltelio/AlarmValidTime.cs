/*
 * Holds the raw start and end words that AlarmValidMode decodes.
 */
namespace Veltelio
{
  public class AlarmValidTime : ControllerObject
  {
    public AlarmValidTime(long id, string name = null, string friendlyName = null)
      : base(id, name, friendlyName)
    {

    }


  }
}
