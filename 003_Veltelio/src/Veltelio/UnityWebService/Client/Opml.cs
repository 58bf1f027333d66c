using System.Xml.Serialization;

namespace Veltelio.UnityWebService.Client
{
	/// <summary>
	/// The OPML station list of the radio directory read by WebClient.GetChannelsAsync; only the
	/// outline attributes it reads are mapped.
	/// </summary>
	[XmlRoot("opml")]
	public class opml
	{
		[XmlArrayItem("outline")]
		public opmlBodyOutline[] body { get; set; }
	}

	public class opmlBodyOutline
	{
		[XmlAttribute]
		public string text { get; set; }

		[XmlAttribute]
		public string image { get; set; }

		[XmlAttribute]
		public string guide_id { get; set; }
	}
}
