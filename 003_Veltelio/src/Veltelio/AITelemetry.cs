/*
 * A single shared telemetry sink for IAITelemetry whose tracking methods have empty bodies, so
 * event, exception and trace calls return without effect. Instance ignores its component, key and
 * version arguments and always hands back the same static object.
 */
using System;
using System.Collections.Generic;

namespace Veltelio
{
    internal sealed class AITelemetry : IAITelemetry
    {
        private static AITelemetry _instance = new AITelemetry();

        internal static AITelemetry Instance(string componentName = null,  string instrumentationKey = null, string appVersion = null)
        {
            return _instance;
        }

        public void TrackEvent(string eventName, Dictionary<string, string> properties = null, Dictionary<string, double> metrics = null, string operationId = null)
        {
        }

        public void TrackException(Exception exceptionTelemetry, Dictionary<string, string> properties, Dictionary<string, double> metrics, string operationId)
        {
        }

        public void TrackTrace(string message, Dictionary<string, string> properties, string operationId)
        {
        }
    }
}
