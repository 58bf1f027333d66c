/*
 * Reports a room panel's state from a single raw double and carries a reset action that receives
 * the repository client when present.
 */
namespace Veltelio
{
  public class RoomState : ControllerObject
  {
    public RoomState(long id, string name = null, string friendlyName = null)
      : base(id, name, friendlyName)
    {

    }

    public PanelState Status
    {
      get
      {
        if (Values?.Length == 1)
        {
          if ((object)Values[0] is double value)
          {
            int intValue = (int)value;
            // Only whole numbers naming one of the five listed states pass; 2.5, or an integer
            // outside that list, falls through to Unknown.
            if (value == intValue)
            {
              switch ((PanelState)intValue)
              {
                case PanelState.Unknown:
                case PanelState.Visit:
                case PanelState.DoNotDisturb:
                case PanelState.Cleaning:
                case PanelState.Contagion:
                  return (PanelState)intValue;
              }
            }
          }
        }
        return PanelState.Unknown;
      }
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
