/*
 * A mutable model of one controller object. Each Set overload overwrites the name, type, enabled
 * flag, state and data state, then raises Update once, so listeners see all fields already
 * changed. The overloads differ only in how they touch Values: one leaves it alone, one replaces
 * the whole array, and one writes a single slot picked by the state.
 */
namespace Veltelio
{
	public class ControllerObject
	{
		public event UpdateEventHandler Update;

		public ControllerObject(long id, string name = null, string friendlyName = null)
		{
			Id = id;
			Name = name;
			FriendlyName = friendlyName;
		}

		public long Id { get; set; }

		public string Name { get; set; }

		public string FriendlyName { get; set; }



		public string Properties { get; set; }

		public int? DisplayOrder { get; set; }

		public ControllerObjectType Type { get; set; }

		public bool Enabled { get; set; }

		public int State { get; set; }

		public object[] Values { get; set; }



		public string SubType { get; set; }

		/// <summary>
		/// True only when SubType starts with NotShow_, in any letter case. Null or empty gives
		/// false.
		/// </summary>
		public bool IsNotShow
		{
			get
			{
				if (string.IsNullOrEmpty(SubType))
				{
					return false;
				}
				if (!SubType.StartsWith("NotShow_", System.StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				return true;
			}
		}




		public virtual ControllerObjectDataState DataState { get; set; }

		public virtual void Set(string name, ControllerObjectType type, bool enabled, int state,
			ControllerObjectDataState dataState)
		{
			Name = name;
			Type = type;
			Enabled = enabled;
			State = state;
			DataState = dataState;

			if (Update != null)
			{
				Update(this, new UpdateEventArgs());
			}
		}

		public virtual void Set(string name, ControllerObjectType type, bool enabled, int state,
			ControllerObjectDataState dataState, object[] values)
		{
			Name = name;
			Type = type;
			Enabled = enabled;
			State = state;
			DataState = dataState;
			Values = values;

			if (Update != null)
			{
				Update(this, new UpdateEventArgs());
			}
		}

		public virtual void Set(string name, ControllerObjectType type, bool enabled, int state,
			ControllerObjectDataState dataState, object value)
		{
			Name = name;
			Type = type;
			Enabled = enabled;
			State = state;
			DataState = dataState;
			// The value is stored only when Values exists and state is a valid index. With three
			// values and state 2 it replaces the last one. With state 3 it is dropped, though
			// State still becomes 3.
			if (0 <= state && state < Values?.Length)
			{
				Values[state] = value;
			}

			if (Update != null)
			{
				Update(this, new UpdateEventArgs());
			}
		}

		public virtual void SetObjectRepository(object client)
		{
		}
	}
}
