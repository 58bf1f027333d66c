/*
 * Defines telemetry record kinds and trace severities; severities ascend from Verbose 0 to
 * Critical 4.
 */
namespace Veltelio
{
    public enum TelemetryType
    {
        Request,
        Event,
        Trace,
        Dependency
    }

    public enum TraceSeverityLevel
    {
        Verbose = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Critical = 4
    }
}
