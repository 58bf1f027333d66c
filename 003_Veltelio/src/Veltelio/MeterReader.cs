/*
 * Holds three meter-related controller objects that expose their values as numbers. MeterReader
 * and PowerCost accept only a single double in Values and return null otherwise. Tariff24h keeps
 * one value per hour, indexed by hour of day. It picks the current hour in Europe/Oslo time and
 * formats that value. MeterReader links to a PowerCost and a Tariff24h, and its
 * SetObjectRepository does nothing.
 */
using System;

namespace Veltelio
{
    /// <summary>
    /// Represents a meter reader device
    /// </summary>
    public class MeterReader : ControllerObject
    {
        public PowerCost PowerCost
        {
            get; set;
        }

        public Tariff24h Tariff24h
        {
            get; set;
        }

        public MeterReader(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName) { }

        public override void SetObjectRepository(IObjects client) { }

        public double? Value
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double)
                    return (double)Values[0];

                return null;
            }
        }
    }

    /// <summary>
    /// Represents a tariff device
    /// </summary>
    public class Tariff24h : ControllerObject
    {
        public Tariff24h(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName) { }

        public double? TariffValue(int index)
        {
            // An index at or past the end of Values, null Values, or a non-double entry gives
            // null.
            if (Values?.Length > index && Values[index] is double)
                return (double)Values[index];

            return null;
        }

        public string GetCurrentHourValueInKw()
        {
            TimeZoneInfo noTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Oslo");
            DateTime noNow = TimeZoneInfo.ConvertTime(DateTime.Now, noTimeZone);
            // Hours is always 0 to 23, so the hour of day is the index into Values.
            TimeSpan CurrentHour = noNow.TimeOfDay;

            if (Values?.Length > CurrentHour.Hours)
            {
                if (TariffValue(CurrentHour.Hours).HasValue)
                {
                    if (TariffValue(CurrentHour.Hours) > 0)
                    {
                        // The value is divided by 1000 and rounded to two decimals, so 1500
                        // becomes 1.5. ToString uses the current culture, so the decimal separator
                        // can be a comma.
                        return  Math.Round((double)TariffValue(CurrentHour.Hours) / 1000, 2).ToString();
                    }
                }
            }

            // This return covers values that are too short, not a double, or zero or negative.
            return "--";
        }
    }

    /// <summary>
    /// Represents a power cost device
    /// </summary>
    public class PowerCost : ControllerObject
    {
        public PowerCost(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName) { }

        public double? Value
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double)
                    return (double)Values[0];

                return null;
            }
        }
    }
}
