/*
 * Carries one received event as a timestamp, subject and text. All three are set once in the
 * constructor and are read-only to outside code.
 */
using System;

namespace Veltelio {
    public class EventReceivedEventArgs {
        public EventReceivedEventArgs(DateTime timestamp, string subject, string text) {
            Timestamp = timestamp;
            Subject = subject;
            Text = text;
        }

        public DateTime Timestamp { get; protected set; }
        public string Subject { get; protected set; }
        public string Text { get; protected set; }
    }
}
