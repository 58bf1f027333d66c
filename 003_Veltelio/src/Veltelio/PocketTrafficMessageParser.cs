/*
 * Handles text lines from a traffic server connection. A few line kinds become project-data
 * signals or TrafficServerClient callbacks, and any other line goes to the base parser. The whole
 * parse runs inside an operation-id scope taken from the message header, and messages that are not
 * lines are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltelio.Util;
using Veltelio.Util.OperationContext;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    /// <summary>
    /// Represents controller message parser.
    /// </summary>
    public class PocketTrafficMessageParser : BasicTrafficMessageParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PocketTrafficMessageParser"/> class.
        /// </summary>
        public PocketTrafficMessageParser() {}

        /// <summary>
        /// Finalizes an instance of the <see cref="PocketTrafficMessageParser"/> class.
        /// </summary>
        ~PocketTrafficMessageParser()
        {
            // Runs when the garbage collector finalizes the parser, and only writes a note to the
            // console.
            Console.WriteLine($"{nameof(PocketTrafficMessageParser)} disposing");
        }

        /// <inheritdoc/>
        public override async Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPos)
        {
            // The scope is disposed only after the awaited base call finishes, so it covers the
            // whole parse.
            using (new DisposableOperationId(message.Header.OperationId))
            {
                if (message.Type == MessageType.Line)
                {
                    controllerClient.ControllerLogger?.LogDebug($"[{controllerClient.ClientHash}] <<<<< {message.Value}");
                    // Keywords are matched on an upper-cased copy, so they are case-insensitive;
                    // the original text is still used where the case of the fields matters.
                    string upperValue = message.Value.ToUpperInvariant();
                    if (upperValue.StartsWith("CLIENT_DEVICE_CONFIG_MODIFIED", StringComparison.Ordinal))
                    {
                        ProjectData.Global.SignalClientDeviceConfigModified(message.Header.OperationId);
                        return;
                    }
                    else if (upperValue.StartsWith("ZONE_MODIFIED", StringComparison.Ordinal))
                    {
                        // Fields are split on single spaces, so "ZONE_MODIFIED <id> <time>
                        // <state>" is read as indexes 1 to 3. A doubled space gives an empty field
                        // and shifts every later position.
                        string[] values = upperValue.Split(' ');
                        if (values.Length < 4)
                        {
                            return;
                        }

                        // A field that fails to parse keeps its default (Guid.Empty,
                        // DateTime.MinValue or 0), and the signal is raised anyway.
                        var zoneId = Guid.Empty;
                        Guid.TryParse(values[1], out zoneId);

                        DateTime zoneTimestamp;
                        _ = DateTime.TryParse(values[2], out zoneTimestamp);

                        int zoneState;
                        _ = int.TryParse(values[3], out zoneState);

                        ProjectData.Global.SignalClientDeviceZoneModified(new ZoneModifiedEventArgs(zoneId, zoneState, zoneTimestamp, message.Header.OperationId));
                        return;
                    }
                    else if (upperValue.StartsWith("ALARM ", StringComparison.Ordinal))
                    {
                        // Unlike the other kinds, empty entries are removed here, so extra spaces
                        // between alarm fields are tolerated; "ALARM 1  <guid> 2 3" still gives
                        // four parameters.
                        List<string> alarmParameters = message.Value.Substring("ALARM ".Length).Split(' ').Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
                        if (alarmParameters.Count < 4) // ignore job update events.
                        {
                            return;
                        }

                        // All four fields must parse; if any one fails, the line is dropped
                        // without reaching the base parser.
                        if (alarmParameters[0].TryParseInvariantInt(out var guidType) &&
                        Guid.TryParse(alarmParameters[1], out var guid) &&
                        alarmParameters[2].TryParseInvariantInt(out int alarmType) &&
                        alarmParameters[3].TryParseInvariantInt(out int alarmState))
                        {
                            (controllerClient as TrafficServerClient).OnAlarmReceived(
                                    (GuidType)guidType,
                                    guid,
                                    (UnityWebService.Client.AlarmTypeCodes)alarmType,
                                    (UnityWebService.Client.AlarmStateCodes)alarmState);
                            return;
                        }
                    }
                    else if (upperValue.StartsWith("RPC ", StringComparison.Ordinal))
                    {
                        // Split from the original text so id, remote guid and metadata keep their
                        // case; tokens after the fourth are ignored, so metadata is a single word.
                        List<string> values = message.Value.Split(' ').ToList();
                        if (values.Count < 4)
                        {
                            return;
                        }

                        string id = values[1];
                        string remoteGuid = values[2];
                        string metadata = values[3];
                        (controllerClient as TrafficServerClient).OnRpcReceived(id, remoteGuid, metadata);
                        return;
                    }
                    else if (upperValue.StartsWith("NudgeEventChangedNotification".ToUpper(), StringComparison.Ordinal))
                    {
                        (controllerClient as TrafficServerClient).OnEventReceived(DateTime.Now, "NudgeEventChangedNotification " + message.Header.OperationId, message.Value);
                        return;
                    }
                    else
                    {
                        // Any other line goes to the base parser with an empty operation and -2,
                        // not the strOperation and iPos this method received.
                        await base.ParseMessageAsync(controllerClient, message, string.Empty, -2).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
