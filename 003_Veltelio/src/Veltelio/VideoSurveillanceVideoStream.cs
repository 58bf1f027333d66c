/*
 * Holds the URL of one of a device's video streams.
 */
namespace Veltelio
{
    public class VideoSurveillanceVideoStream
    {
        public string Url { get; set; }
    }
}
