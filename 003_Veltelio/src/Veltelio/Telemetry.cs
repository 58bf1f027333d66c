/*
 * Builds telemetry records and hands them to one process-wide sender. SetChannel stores that
 * sender in a static field, and Write passes each record to it. Until SetChannel is called, or
 * after it is given null, Write silently drops records.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    internal class TrafficServerInterface { }

    public class Telemetry
    {
        public delegate void TelemetrySender(Telemetry t);

        /// <summary>
        /// Shared by all instances; a later SetChannel call replaces the earlier sender.
        /// </summary>
        private static TelemetrySender _sender;

        public Telemetry()
        {
            // Reads the version of the assembly that defines this instance's runtime type.
            ApplicationVersion = GetType().GetTypeInfo().Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// token must not be null, since its ClientType becomes ComponentName. The parameterless
        /// constructor leaves SeverityLevel null, but this one defaults it to Information and the
        /// type to Event.
        /// </summary>
        public Telemetry(string title, Token token, TelemetryType type = TelemetryType.Event,
            TraceSeverityLevel severityLevel = TraceSeverityLevel.Information)
        {
            TelemetryType = type;
            Title = title;
            ComponentName = token.ClientType;
            ApplicationVersion = GetType().GetTypeInfo().Assembly.GetName().Version.ToString();
            SeverityLevel = severityLevel;
        }

        public TelemetryType TelemetryType { get; set; }

        #region common

        public string Title { get; set; }
        public string ComponentName { get; set; }

        public string ApplicationVersion { get; set; }

        #endregion

        #region TelemetryRequest

        public double? Duration { get; set; }

        public TraceSeverityLevel? SeverityLevel { get; set; }

        #endregion

        #region TelemetryTraffic

        public string DependencyKind { get; set; }

        #endregion

        public string TraceDetails { get; set; }

        /// <summary>
        /// Both dictionaries start null, because neither constructor creates them.
        /// </summary>
        public IDictionary<string, string> Properties { get; set; }

        public IDictionary<string, double> Metrics { get; set; }

        public static void Write(Telemetry t)
        {
            _sender?.Invoke(t);
        }

        public static void SetChannel(TelemetrySender sender)
        {
            _sender = sender;
        }
    }
}
