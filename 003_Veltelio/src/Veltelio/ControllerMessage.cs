/*
 * Represents one framed controller message: its type byte, its text with trailing whitespace
 * removed, an optional parsed header and a direction flag, plus formatting for debug logs.
 * ControllerMessageHeader splits the raw header text and extracts the operation id.
 */
using System;
using static Veltelio.ControllerClient;

namespace Veltelio
{
	public class ControllerMessage
	{
		public ControllerMessage(byte type, string value, string headers)
		{
			Type = type;
			Value = value.TrimEnd();
			// With null headers, Header stays null and both ToString forms return only the value.
			if (headers != null)
				Header = new ControllerMessageHeader(headers);
		}

		/// <summary>
		/// The framing bytes of a message (SmuxControlBytes): Command starts the body, Normal the
		/// header, and Echo ends the message.
		/// </summary>
		public static class ControllerMessageType
		{
			public const byte Command = SmuxControlBytes.MessageBegin;
			public const byte Echo = SmuxControlBytes.MessageEnd;
			public const byte Normal = SmuxControlBytes.HeaderBegin;
		}

		public bool isOut { get; set; }
		public byte Type { get; set; }
		public string Value { get; set; }
		public ControllerMessageHeader Header { get; set; }

		public override string ToString()
		{
			if (Header != null)
				return Value + $" ({Header?.ToString()})";
			return Value;
		}

		/// <summary>
		/// The pretty form shows only the time of day and direction, as in "hh:mm:ss.fff &gt;&gt;
		/// text" for an outgoing message. The full form adds the date, operation id and client
		/// hash.
		/// </summary>
		public string ToString(DebugMessageFromClientEventArgs e, bool isPrettyPrint = false )
		{
			if (Header != null)
			{
				if (isPrettyPrint)
				{
					return 
						$"{e.TimeStampUtc:HH:mm:ss.fff}" +
						(isOut ? " >> " : " << ") +
						$"{Value}";
				}
				else
				{
					return
						$"{e.TimeStampUtc:yyyy-MM-dd HH:mm:ss.fff}" +
						$" [OID:{Header.OperationId} {e.ClientHash}] " +
						(isOut ? ">> " : "<< ") +
						$"{ Value }";
				}
			
			}
			return Value;
		}

	}

	/// <summary>
	/// The type of a received message whose body began with the MessageBegin byte, the only type
	/// the parsers read.
	/// </summary>
	public static class ControllerMessageType
	{
		/// <summary>
		/// Raw and Incoming share one byte value, so comparing a type against them cannot tell them
		/// apart.
		/// </summary>
		public const byte Raw = SmuxControlBytes.MessageBegin;
		public const byte Incoming = SmuxControlBytes.MessageBegin;
	}

	public static class MessageType
	{
		public const byte Line = SmuxControlBytes.MessageBegin;
	}

	public class ControllerMessageHeader
	{
		public string[] Headers {get;set;}
		public string OperationId { get; set; }

		public ControllerMessageHeader(string headers)
		{
			// Headers are separated by the 0x07 character, and each has the form "name value". For
			// example, "oid 42" sets OperationId to 42, a header with no space is skipped, and a
			// later oid header overwrites an earlier one.
			Headers = headers.Split(new char[] { (char)0x07 });
			foreach (var header in Headers)
			{
				int i = header.IndexOf(' ');
				if (i != -1)
				{
					if (header.Substring(0, i).Equals("oid", StringComparison.OrdinalIgnoreCase))
					{
						OperationId = header.Substring(i + 1).Trim();
                    }
				}
			}
		}
		public override string ToString()
		{
			return $"Operation ID: {OperationId}";
		}
	}
}
