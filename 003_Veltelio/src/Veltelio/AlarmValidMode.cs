/*
 * Interprets an alarm validity mode value and decodes the start or end entry of its linked
 * AlarmValidTime into named fields. Status accepts only a single whole-number double within the
 * enum's Unknown to AlwaysInvalid range and returns null otherwise.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Veltelio
{
  public class AlarmValidMode : ControllerObject
  {
    public AlarmValidMode(long id, string name = null, string friendlyName = null)
      : base(id, name, friendlyName)
    {

    }

    public AlarmValidTime AlarmValidTime { get; set; }

    public AlarmValidModeTypes? Status
    {
      get
      {
        if (Values?.Length == 1)
        {
          if ((object)Values[0] is double value)
          {
            int intValue = (int)value;
            // Rejects fractional values such as 2.5 instead of truncating them.
            if (value == intValue)
            {
              var typeValue = (AlarmValidModeTypes)intValue;
              if (typeValue >= AlarmValidModeTypes.Unknown && typeValue <= AlarmValidModeTypes.AlwaysInvalid)
              {
                return (AlarmValidModeTypes)intValue;
              }
            }
          }
        }
        return null;
      }
    }

    public Dictionary<string, int> GetAlarmValidTimeProperties(bool isStart)
    {
      var result = new Dictionary<string, int>();
      // Needs at least three values: index 1 holds the start word and index 2 the end word.
      if (AlarmValidTime?.Values?.Length > 2)
      {
        // A negative word prints as eight two's-complement hex digits, and any word above
        // 0xFFFFFFF also exceeds seven digits, so both fail the length check and return null.
        string binaryString = System.Convert.ToString(System.Convert.ToInt32(AlarmValidTime.Values[isStart ? 1 : 2]), 16).PadLeft(7, '0');
        // Seven hex digits split as weekday (2), minutes (3), state (1), mode (1); e.g. "1A05B21"
        // gives weekday 0x1A=26, minutes 0x05B=91, state 2, mode 1. Leading zero digits are put
        // back, so weekdays below 0x10 (Monday to Thursday only) still read.
        if (binaryString.Length == 7)
        {
          try
          {
            result["weekday"] = int.Parse(binaryString.Substring(0, 2), NumberStyles.HexNumber);
            result["minutes"] = int.Parse(binaryString.Substring(2, 3), NumberStyles.HexNumber);
            result["state"] = int.Parse(binaryString.Substring(5, 1), NumberStyles.HexNumber);
            result["mode"] = int.Parse(binaryString.Substring(6, 1), NumberStyles.HexNumber);
            return result;
          }
          catch { }
        }
      }
      return null;
    }
  }
}
