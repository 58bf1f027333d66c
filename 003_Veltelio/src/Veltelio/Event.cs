/*
 * Data record of one event: a timestamp with a subject and text.
 */
using System;

namespace Veltelio
{
    public class Event
    {
        public DateTime Timestamp { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }
    }
}
