/*
 * Reports an air-flow object's mode by decoding one raw double with the AirFlowModus mapping.
 */
namespace Veltelio
{
  public class AirFlow : ControllerObject
  {
    public AirFlow(long id, string name = null, string friendlyName = null)
      : base(id, name, friendlyName)
    {

    }

    public AirFlowModusType Status
    {
      get
      {
        // Anything but exactly one double yields Unknown.
        if (Values?.Length == 1 && Values[0] is double rawValue)
        {
          return AirFlowModus.GetAirFlowModusTypeFromRawValue(rawValue);
        }
        return AirFlowModusType.Unknown;
      }
    }

  }
}
