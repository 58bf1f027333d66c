/*
 * Wraps a sequence of video surveillance devices in one object.
 */
using System.Collections.Generic;

namespace Veltelio
{
    public class VideoSurveillanceDevices
    {
        public IEnumerable<VideoSurveillanceDevice> Devices { get; set; }
    }
}
