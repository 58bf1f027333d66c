/*
 * Describes one video surveillance device: its id, name, zone id, numeric tech and type codes, and
 * its video streams.
 */
using System;
using System.Collections.Generic;

namespace Veltelio
{
    public class VideoSurveillanceDevice
    {
        public Guid DeviceId { get; set; }

        public string Name { get; set; }

        public IList<VideoSurveillanceVideoStream> VideoStreams { get; set; }

        public int Tech { get; set; }

        public Guid ZoneId { get; set; }
        public int Type { get; set; }
    }
}
