/*
 * Routes type 1 traffic lines and ignores other types. The upper-cased text is checked by ordinal
 * prefix against three change notices; zone event and zone presence notices are not among them and
 * reach the base parser. On a match, the handler runs on the client, cast to TrafficServerClient,
 * and the method returns. Everything runs inside a DisposableOperationId scope built from the
 * header's operation ID, so the message needs a header.
 */
using Veltelio.Util.OperationContext;
using System;
using System.Threading.Tasks;

namespace Veltelio
{
	public class WallPanelTrafficMessageParser : BasicTrafficMessageParser
	{
		public WallPanelTrafficMessageParser()
			: base()
		{
		}

		~WallPanelTrafficMessageParser()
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

					// A bare PROJECT_MODIFIED, with its trailing whitespace trimmed, misses this
					// check because of the space and goes to the base parser.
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
