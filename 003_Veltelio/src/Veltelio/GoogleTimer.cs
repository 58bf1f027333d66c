/*
 * Holds up to ten calendar slots that arrive as space-separated text, and turns each slot's
 * minute-of-day, day and month fields into formatted date and time strings. Set parses the values
 * into the Slots array, creating slot objects on first use and updating them in place afterwards.
 * It then compares a JSON snapshot of the raw values with the previous one to set HasNewEvents,
 * and passes everything on to the base class. GoogleTimerSlot builds a DateTime in the current
 * year from its stored fields, and each display property picks a short or long date and/or time
 * format from it.
 */
using System;
using Newtonsoft.Json;

namespace Veltelio
{
	public class GoogleTimer : ControllerObject
	{
		/// <summary>
		/// JSON of the last values array that differed from the one before it; null until the first
		/// Set, so the first call always reports new events.
		/// </summary>
		private string _serialization;
		private IObjects _objects;

        /// <summary>
        /// Starts true, so the timer reads as changed before any Set; Set then recomputes it on
        /// every call.
        /// </summary>
        public bool HasNewEvents { get; set; } = true;
        
        static int _googleEventsNumber = 10;
		/// <summary>
		/// Fixed length of ten; Set fills it only when exactly that many values arrive.
		/// </summary>
		public GoogleTimerSlot[] Slots { get; protected set; } = new GoogleTimerSlot[_googleEventsNumber];

		public GoogleTimer(long id, string name = null, string friendlyName = null)
			: base(id, name, friendlyName)
		{ }

		public override void Set(string name, ControllerObjectType type, bool enabled, int state, ControllerObjectDataState dataState, object[] values)
		{
			// Any other length skips parsing and leaves existing slots as they were, but the
			// change flag and the base state are still updated below.
			if (values.Length == _googleEventsNumber)
			{
				for (int i = 0; i < values.Length; i++)
				{
					// Each value must split into at least nine space-separated tokens: token 0 is
					// not read, 1 is the set flag, 2–4 are start minute, day and month, 5–7 the
					// end fields, and 8 the description. For example, "x 1 605 3 4 660 3 4 Lunch"
					// gives a set slot from 10:05 to 11:00 on day 3 of month 4. Fewer tokens throw
					// IndexOutOfRangeException.
					string[] zoneSlot = values[i].ToString().Split(' ');
					if (Slots[i] == null)
					{
						Slots[i] = new GoogleTimerSlot();
					}

					// Any positive number marks the slot as set; zero, negative or unparsable text
					// leaves it unset.
					Slots[i].IsSlotSet = ParseInt(zoneSlot[1].ToString()) > 0 ? true : false;
					Slots[i].StartMin = ParseInt(zoneSlot[2].ToString());
					Slots[i].StartDay = ParseInt(zoneSlot[3].ToString());
					Slots[i].StartMonth = ParseInt(zoneSlot[4].ToString());
					Slots[i].EndMin = ParseInt(zoneSlot[5].ToString());
					Slots[i].EndDay = ParseInt(zoneSlot[6].ToString());
					Slots[i].EndMonth = ParseInt(zoneSlot[7].ToString());
					Slots[i].Description = zoneSlot[8].ToString();
				}
			}
			string json = JsonConvert.SerializeObject(values);
			// The comparison ignores case, so values that differ only in letter case count as
			// unchanged.
			if (json.Equals(_serialization, StringComparison.OrdinalIgnoreCase))
			{
				HasNewEvents = false;
			}
			else
			{
				HasNewEvents = true;
				_serialization = json;
			}
			base.Set(name, type, enabled, state, dataState, values);
		}

		public override void SetObjectRepository(IObjects objects)
		{
			_objects = objects;
		}

		/// <summary>
		/// Returns 0 for text that is not a valid int, including out-of-range numbers, instead of
		/// throwing.
		/// </summary>
		int ParseInt(string input)
		{
			int result = 0;
			int.TryParse(input, out result);
			return result;
		}

	}

    public class GoogleTimerSlot
    {
        private string _description;
        public GoogleTimerSlot() { }

        public GoogleTimer GoogleTimer { get; protected set; }
        public bool IsSlotSet { get; set; }
        public int StartMin { get; set; }
        public int StartDay { get; set; }
        public int StartMonth { get; set; }
        public int EndMin { get; set; }
        public int EndDay { get; set; }
        public int EndMonth { get; set; }
        public string Description
        {
            get { return _description; }
            // Because Set splits on spaces, a description arrives as a single token; each tilde in
            // it becomes a space here.
            set { _description = value.Replace('~', ' '); }
        }

        /// <summary>
        /// Each property below is one flag combination of GetTimeString; start and end variants
        /// differ only in which fields GetDateTime reads.
        /// </summary>
        public string ShortStartDateTime
        {
            get { return GetTimeString(true, true, true, true); }
        }

        public string ShortEndDateTime
        {
            get { return GetTimeString(true, true, false, true); }
        }

        public string LongStartDateTime
        {
            get { return GetTimeString(true, true, true, false); }
        }

        public string LongEndDateTime
        {
            get { return GetTimeString(true, true, false, false); }
        }

        public string LongStartDate
        {
            get { return GetTimeString(true, false, true, false); }
        }

        public string LongEndDate
        {
            get { return GetTimeString(true, false, false, false); }
        }

        public string ShortStartDate
        {
            get { return GetTimeString(true, false, true, true); }
        }

        public string ShortEndDate
        {
            get { return GetTimeString(true, false, false, true); }
        }

        public string ShortStartTime
        {
            get { return GetTimeString(false, true, true, true); }
        }

        public string ShortEndTime
        {
            get { return GetTimeString(false, true, false, true); }
        }

        /// <summary>
        /// Uses the DayOfWeek enum name, so the text does not follow the current culture, unlike
        /// the formatted strings above.
        /// </summary>
        public string StartDayOfWeek
        {
            get { return GetDateTime(true).DayOfWeek.ToString(); }
        }

        public string EndDayOfWeek
        {
            get { return GetDateTime(false).DayOfWeek.ToString(); }

        }

        /// <summary>
        /// The minute count is split into hours and minutes, e.g. 605 gives 10 h 5 min, and added
        /// to midnight of the given day in the current year. Minutes of 1440 or more roll into a
        /// later day. Day and month must be valid for this year; the zeros of a never-filled slot
        /// make the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTime GetDateTime(bool isStart)
        {
            int min = 0;
            int day = 0;
            int month = 0;
            if (isStart)
            {
                min = StartMin;
                day = StartDay;
                month = StartMonth;
            }
            else
            {
                min = EndMin;
                day = EndDay;
                month = EndMonth;
            }

            int m = min % 60;
            int h = (min - m) / 60;

            TimeSpan ts = new TimeSpan(h, m, 0);

            DateTime dt = new DateTime(DateTime.Now.Year, month, day) + ts;

            return dt;
        }

        /// <summary>
        /// All formats follow the current culture; when hasDate is false, only the time is
        /// returned, short or long as isShort says.
        /// </summary>
        string GetTimeString(bool hasDate, bool hasTime, bool isStart, bool isShort)
        {
            var dt = GetDateTime(isStart);

            if (hasDate)
            {
                if (isShort)
                {
                    if (!hasTime) return dt.ToShortDateString() ?? "";

                    return dt.ToShortDateString() + " " + dt.ToShortTimeString();
                }
                else
                {
                    if (!hasTime) return dt.ToLongDateString() ?? "";
                    return dt.ToLongDateString() + " " + dt.ToLongTimeString();
                }
            }
            else
            {
                if (isShort)
                    return dt.ToShortTimeString();
                return dt.ToLongTimeString();
            }
        }
    }
}
