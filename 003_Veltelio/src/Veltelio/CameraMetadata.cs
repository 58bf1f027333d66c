/*
 * A plain copy of a camera's id, name and latest-image URL.
 */
using System;

namespace Veltelio
{
	public class CameraMetadata
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string LatestImageUrl { get; set; }
	}
}
