/*
 * Plain data for one radio channel: its id, names, image values, URL and channel number.
 */
using System;

namespace Veltelio
{
    public class RadioChannel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public string Image { get; set; }

        public string FullImageUrl { get; set; }

        public string Url { get; set; }

        public int ChannelNo { get; set; }
    }
}
