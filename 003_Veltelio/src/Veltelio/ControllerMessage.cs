using System;
using static Veltelio.ControllerClient;

namespace Veltelio
{
	public class ControllerMessage
	{
		/// <summary>
		/// Throws if value is null. Trailing whitespace is trimmed, and the header is parsed only
		/// when given.
		/// </summary>
		public ControllerMessage(byte type, string value, string headers)
		{
			Type = type;
			Value = value.TrimEnd();
			if (headers != null)
				Header = new ControllerMessageHeader(headers);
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
		/// The pretty form omits the date and operation id. Without a header only the value is
		/// returned.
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

	public class ControllerMessageHeader
	{
		public string[] Headers {get;set;}
		public string OperationId { get; set; }

		public ControllerMessageHeader(string headers)
		{
			// Headers are separated by BEL (0x07). An entry "oid X" sets OperationId, and the last
			// match wins.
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
