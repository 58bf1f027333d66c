/*
 * Holds one telemetry record plus a single static sender delegate that is shared by the whole
 * process. SetChannel installs the sender and Write passes a record to it. Write does nothing
 * until a channel has been set. TrafficServerClient installs its own WriteTelemetry in its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Veltelio
{
    public class Telemetry
    {
        public TelemetryType TelemetryType { get; set; }

        public string Title { get; set; }

        public string ComponentName {get; set; }

        public string ApplicationVersion { get; set; }

        public double? Duration { get; set; }

        public TraceSeverityLevel? SeverityLevel { get; set; }

        public string DependencyKind { get; set; }

        public string TraceDetails { get; set; }

        public IDictionary<string, string> Properties { get; set; }

        public IDictionary<string, double> Metrics { get; set; }

        /// <summary>
        /// There is one slot for all instances, and each SetChannel call replaces whatever was
        /// there before.
        /// </summary>
        private static TelemetrySender _sender;

        public delegate void TelemetrySender(Telemetry t);

        /// <summary>
        /// GetType() returns the runtime type, so a subclass declared in another assembly reports
        /// that assembly's version.
        /// </summary>
        public Telemetry() => ApplicationVersion = GetType().GetTypeInfo().Assembly.GetName().Version.ToString();

        public Telemetry(
            string title,
            Token token,
            TelemetryType type = TelemetryType.Event,
            TraceSeverityLevel severityLevel = TraceSeverityLevel.Information)
        {
            TelemetryType = type;
            Title = title;
            ComponentName = token.ClientType;
            ApplicationVersion = GetType().GetTypeInfo().Assembly.GetName().Version.ToString();
            SeverityLevel = severityLevel;
        }

        /// <summary>
        /// When no channel has been set, the record is dropped without any error.
        /// </summary>
        public static void Write(Telemetry t) => _sender?.Invoke(t);

        public static void SetChannel(TelemetrySender sender) => _sender = sender;
    }
}
