/*
 * Defines a device rule that holds a modus, a list of time-slot strings and an index, plus
 * extensions that split the first non-blank slot string on colons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veltelio
{
    public static class UniversalRuleExtensions
    {
        public static string[] SplitTime(this UniversalRule rule)
        {
            return UniversalRuleExtensions.SplitTimeSub(rule.Days);
        }

        /// <summary>
        /// This overload ignores the rule and splits the given slots instead.
        /// </summary>
        public static string[] SplitTime(this UniversalRule rule, List<string> slots)
        {
            return UniversalRuleExtensions.SplitTimeSub(slots);
        }

        /// <summary>
        /// "07:30" gives ["07", "30"], and a list holding only blank entries gives null.
        /// </summary>
        private static string[] SplitTimeSub(List<string> slots)
        {
            var h = slots.FirstOrDefault(d => !string.IsNullOrWhiteSpace(d));
            if (h == null)
            {
                return null;
            }
            var splitted = h.Split(':');
            return splitted;
        }
    }

	/// <summary>
	/// Definition of a time of day rule for a device.
	/// </summary>
	public class UniversalRule
	{
		public UniversalRule(IModusType modusType, List<string> _slots)
		{
			Id = Guid.NewGuid().ToString();
			ModusType = modusType;
			Days = _slots;
			// Each rule gets a new GUID string as Id, and Index starts at -1.
			Index = -1;
        }

		public string Id { get; set; }

		public IModusType ModusType { get; set; }

		public List<string> Days { get; set; }

		public int Index { get; set; }
	}
}
