/*
 * Exposes a reset action for default settings and, when the action exists, gives it the object
 * repository client.
 */
namespace Veltelio
{
  public class DefaultSetting : ControllerObject
  {
    public DefaultSetting(long id, string name = null, string friendlyName = null)
      : base(id, name, friendlyName)
    {

    }

    public ControllerAction ResetAction { get; set; }

    public override void SetObjectRepository(IObjects client)
    {
      if (ResetAction != null)
      {
        ResetAction.Client = client;
      }
    }
  }
}
