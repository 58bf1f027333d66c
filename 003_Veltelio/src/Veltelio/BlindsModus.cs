/*
 * Converts blind modes between the BlindsModusType enum and raw integers. BlindsModus wraps one
 * mode as an IModusType, and its GetRawValue returns that mode's integer.
 */
namespace Veltelio
{
	public enum BlindsModusType
	{
		Unknown = -1,
		Open = 0,
		Close = 1,
		Token = 2,
		StartOfDay = 3,
		EndOfDay = 4,
		StopStart = 5,
		StopEnd = 6
	}

	public class BlindsModus : IModusType
	{
		public BlindsModus(BlindsModusType type)
		{
			BlindsModusType = type;
		}

		public BlindsModusType BlindsModusType { get; set; }

		public int GetRawValue()
		{
			return GetRawValueFromBlindsModusType(BlindsModusType);
		}

		/// <summary>
		/// The double is truncated before matching, so 1.9 becomes 1 and gives Close. Only 0 and 1
		/// are recognised; any other value, such as 3, gives Unknown.
		/// </summary>
		internal static BlindsModusType GetBlindsModusTypeFromRawValue(double rawValue)
		{
			switch ((int)rawValue) {
				case (int)BlindsModusType.Open: return BlindsModusType.Open;
				case (int)BlindsModusType.Close: return BlindsModusType.Close;
				default: return BlindsModusType.Unknown;
			}
		}

		/// <summary>
		/// Only Open and Close convert to their numbers; every other mode, StartOfDay included,
		/// returns -1.
		/// </summary>
		internal static int GetRawValueFromBlindsModusType(BlindsModusType type)
		{
			switch (type) {
				case BlindsModusType.Open: return (int)BlindsModusType.Open;
				case BlindsModusType.Close: return (int)BlindsModusType.Close;
				default: return -1;
			}
		}
	}
}
