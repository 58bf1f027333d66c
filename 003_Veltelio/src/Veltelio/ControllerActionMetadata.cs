/*
 * Serializable summary of a controller action plus an untyped metadata payload.
 */
namespace Veltelio
{
	public class ControllerActionMetadata
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public string FriendlyName { get; set; }
		public object Metadata { get; set; }
	}
}
