/*
 * Controls an air-flow mode through a set of controller actions and decodes raw mode numbers into
 * mode types. SetAsync normalizes a requested value, flags the object as Changing, and rolls that
 * back if the set action throws. SetObjectRepository hands one client to each action that is
 * present.
 */
using System.Threading.Tasks;

namespace Veltelio
{
  public class AirFlowModus : ControllerObject
  {
    public AirFlowModus(long id, string name = null, string friendlyName = null)
      : base(id, name, friendlyName)
    {

    }

    public AirFlow AirFlow { get; set; }

    public ControllerAction NormalAction { get; set; }
    public ControllerAction DimmedAction { get; set; }
    public ControllerAction NightAction { get; set; }
    public ControllerAction AwayAction { get; set; }
    public ControllerAction AllOnAction { get; set; }
    public ControllerAction AllOffAction { get; set; }
    public ControllerAction SaveAction { get; set; }

    public SetControllerAction SetAction { get; set; }

    /// <summary>
    /// Pending target of the latest SetAsync; it is restored to the previous target when the set
    /// action fails.
    /// </summary>
    private double _changingTo;

    public async Task SetAsync(double value)
    {
      double oldChangingTo = _changingTo;

      // Values under 1 collapse to 0 and others round to even, so 0.7 becomes 0, 2.5 becomes 2 and
      // 3.5 becomes 4.
      value = (value < 1.0) ? 0.0 : System.Math.Round(value);

      _changingTo = value;
      DataState = DataState | ControllerObjectDataState.Changing;

      try
      {
        // On success this method leaves the Changing flag set.
        await SetAction.InvokeAsync(value).ConfigureAwait(false);
      } catch
      {
        _changingTo = oldChangingTo;
        DataState = DataState & ~ControllerObjectDataState.Changing;
        throw;
      }
    }

    internal static AirFlowModusType GetAirFlowModusTypeFromRawValue(double rawValue)
    {
      // The cast truncates toward zero, so 2.9 reads as Normal and 17.9 as CustomScene. Values 6
      // through 17 are custom scenes, and everything else is Unknown.
      switch ((int)rawValue)
      {
         case 0:
            return AirFlowModusType.AllOff;

          case 1:
            return AirFlowModusType.AllOn;

          case 2:
            return AirFlowModusType.Normal;

          case 3:
            return AirFlowModusType.Dimmed;

          case 4:
            return AirFlowModusType.Night;

          case 5:
            return AirFlowModusType.Away;
            
          default:
            if ((int)rawValue >= 6 && (int)rawValue <= 17)
            {
              return AirFlowModusType.CustomScene;
            }
            break;
      }
      return AirFlowModusType.Unknown;
    }

    /// <summary>
    /// Null action slots are skipped.
    /// </summary>
    public override void SetObjectRepository(IObjects client)
    {
      if (NormalAction != null)
      {
        NormalAction.Client = client;
      }

      if (DimmedAction != null)
      {
        DimmedAction.Client = client;
      }

      if (NightAction != null)
      {
        NightAction.Client = client;
      }

      if (AwayAction != null)
      {
        AwayAction.Client = client;
      }

      if (AllOnAction != null)
      {
        AllOnAction.Client = client;
      }

      if (AllOffAction != null)
      {
        AllOffAction.Client = client;
      }

      if (SetAction != null)
      {
        SetAction.Client = client;
      }

      if (SaveAction != null)
      {
        SaveAction.Client = client;
      }
    }
  }
}
