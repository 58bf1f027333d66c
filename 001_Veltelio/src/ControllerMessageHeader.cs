/*
 * Splits raw header text on the BEL character and takes the operation ID from any field whose
 * first word is oid, in any letter case.
 */
using System;

namespace Veltelio
{
	public class ControllerMessageHeader
	{
		public string[] Headers { get; set; }

		public string OperationId { get; set; }

		public ControllerMessageHeader(string headers)
		{
			Headers = headers.Split('\u0007');

			foreach (string header in Headers)
			{
				int iSep = header.IndexOf(' ');
				if (iSep != -1)
				{
					if (header.Substring(0, iSep).Equals("oid", StringComparison.OrdinalIgnoreCase))
					{
						// If there are several oid fields, the last one wins. Fields with no space
						// are skipped.
						OperationId = header.Substring(iSep + 1).Trim();
					}
				}
			}
		}

		public override string ToString()
		{
			return "Operation ID: " + OperationId;
		}
	}
}
