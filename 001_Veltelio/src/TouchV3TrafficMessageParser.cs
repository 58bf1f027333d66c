/*
 * Routes type 1 traffic lines and ignores other types. The text is upper-cased and checked by
 * ordinal prefix against five change notices. On the first match, the matching handler runs on the
 * client, cast to TrafficServerClient, and the method returns; a client of another type throws
 * InvalidCastException. Unmatched lines go to the base parser. All handling runs inside a
 * DisposableOperationId scope built from the header's operation ID, so a message without a header
 * throws.
 */
using Veltelio.Util.OperationContext;
using System;
using System.Threading.Tasks;

namespace Veltelio
{
	public class TouchV3TrafficMessageParser : BasicTrafficMessageParser
	{
		public TouchV3TrafficMessageParser()
			: base()
		{
		}

		~TouchV3TrafficMessageParser()
		{
		}
		public async override Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPos)
		{
			// block for disposing context of OperationId before Task execution
			using (new DisposableOperationId(message.Header.OperationId))
			{
				if (message.Type == 1)
				{
					controllerClient.ControllerLogger?.LogDebug($"[{controllerClient.ClientHash}] <<<<< {message.Value}");

					string valueUpper = message.Value.ToUpperInvariant();

					if (valueUpper.StartsWith("ZONE_EVENT_MODIFIED", StringComparison.Ordinal))
					{
						((TrafficServerClient) controllerClient).OnZoneEventModified(message);
						return;
					}

					if (valueUpper.StartsWith("ZONE_PRESENCE_MODIFIED", StringComparison.Ordinal))
					{
						((TrafficServerClient) controllerClient).OnZonePresenceModified(message);
						return;
					}

					if (valueUpper.StartsWith("CLIENT_DEVICE_CONFIG_MODIFIED", StringComparison.Ordinal))
					{
						((TrafficServerClient) controllerClient).OnClientDeviceConfigModified(message.Header.OperationId);
						return;
					}

					if (valueUpper.StartsWith("ZONE_MODIFIED", StringComparison.Ordinal))
					{
						((TrafficServerClient) controllerClient).OnZoneModified(message);
						return;
					}

					// Because of the trailing space, a line that is just PROJECT_MODIFIED falls
					// through to the base parser, since its whitespace was trimmed when the
					// message was built.
					if (valueUpper.StartsWith("PROJECT_MODIFIED ", StringComparison.Ordinal))
					{
						((TrafficServerClient) controllerClient).OnProjectModified(message);
						return;
					}

					// oid 1 OK
					// oid 1 E 3 0001 "Err Incorrect Operand"
					await base.ParseMessageAsync(controllerClient, message, string.Empty, -2).ConfigureAwait(false);
				}
			}
		}
	}
}
