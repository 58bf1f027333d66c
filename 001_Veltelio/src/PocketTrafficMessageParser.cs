/*
 * Extends the traffic parser with zone-modified, alarm and nudge-event notifications, which go to
 * TrafficServerClient handlers. Every raw message is also logged at debug level. Prefixes are
 * matched ordinally on the uppercased text, and anything unmatched is passed to the inherited
 * parsing.
 */
using System;
using System.Threading.Tasks;

using Veltelio.Util;

namespace Veltelio
{
    public class PocketTrafficMessageParser : BasicTrafficMessageParser
    {
        ~PocketTrafficMessageParser()
        {
        }

        public async override Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPos) 
        {
            using (new OperationContext.DisposableOperationId(message.Header.OperationId))
            {
                if (message.Type == ControllerMessageType.Raw)
                {
                    // Logs the original text tagged with the client hash before any routing.
                    controllerClient.ControllerLogger?.LogDebug($"[{controllerClient.ClientHash}] <<<<< {message.Value}");
                    string messageUpper = message.Value.ToUpperInvariant();

                    // The nudge prefix is uppercased before comparing because the text it is
                    // matched against is uppercased.
                    if (messageUpper.StartsWith("ZONE_MODIFIED", StringComparison.Ordinal))
                    {
                        ///Sample: ZONE_MODIFIED 79 0 2
                        (controllerClient as TrafficServerClient).OnZoneModified(message);
                    }
                    else if (messageUpper.StartsWith(TrafficServerClient.AlarmReceivedEventArgs.ALARM, StringComparison.Ordinal))
                    {
                        (controllerClient as TrafficServerClient).OnAlarmReceived(message);
                    }
                    else if (messageUpper.StartsWith(TrafficServerClient.EventReceivedEventArgs.NudgeEvent.ToUpper(), StringComparison.Ordinal))
                    {
                        (controllerClient as TrafficServerClient).OnEventReceived(message);
                    }
                    else
                    {
                        // The base call opens its own operation-id scope inside this one, using
                        // the same header id.
                        await base.ParseMessageAsync(controllerClient, message, string.Empty, -2).ConfigureAwait(false);
                    }
                }                
            }
        }
    }
}
