/*
 * Holds one controller line. It keeps the numeric type, the text with trailing whitespace removed
 * and, when header text is given, a parsed header whose operation ID appears in the string forms.
 */
using System;

namespace Veltelio
{
	public class ControllerMessage
	{
		public ControllerMessage(byte type, string value, string headers)
		{
			Type = type;
			// A null value throws here. After trimming, the text never ends in whitespace.
			Value = value.TrimEnd();

			if (headers != null)
			{
				Header = new ControllerMessageHeader(headers);
			}
		}

		public bool isOut { get; set; }

		public byte Type { get; set; }

		public String Value { get; set; }

		public ControllerMessageHeader Header { get; set; }

		public override string ToString()
		{
			return Header != null ? Value + " (" + Header?.ToString() + ")" : Value;
		}

		/// <summary>
		/// With no header, only the text is returned. The pretty form keeps just the time and the
		/// direction arrow, and drops the date, operation ID and client hash.
		/// </summary>
		public string ToString(ControllerClient.DebugMessageFromClientEventArgs e, bool isPrettyPrint = false)
		{
			return Header != null
				? (isPrettyPrint
						? e.TimeStampUtc.ToString("HH:mm:ss.fff") + (isOut ? " >> " : " << ") + Value
						: e.TimeStampUtc.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [OID:" + Header.OperationId + " " + e.ClientHash + "] " + (isOut ? ">> " : "<< ") + Value)
				: Value;
		}
	}
}
