/*
 * Wraps the generated ClientsClient for log entries, trace and event telemetry, device details,
 * site selection, event acknowledgements and device updates, each method forwarding to the
 * matching call with ConfigureAwait(false). None of these methods sets credentials; authentication
 * comes from whatever headers are already on the shared HTTP client. Most take a client identifier
 * that defaults to Self, which addresses the calling client.
 */
using Veltelio.UnityWebService.Client;
using Xamarin.Essentials;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio
{
	public class AppClientsClient : AppBaseClient
	{
		private ClientsClient _client;

		private IWebClientCallback _webClient;

		/// <summary>
		/// Built on first access with the base URL current at that moment; later changes to
		/// _apiBaseUrl, such as those made by AddAuthInfo, do not rebuild it.
		/// </summary>
		private ClientsClient Client
		{
			get
			{
				if (_client == null)
				{
					_client = new ClientsClient(_apiBaseUrl, _httpClient);
				}
				return _client;
			}
		}

		public AppClientsClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
		{
			_webClient = webClient;
		}


		/// <summary>
		/// Level defaults to "Error"; message and details are passed into the request unchanged.
		/// </summary>
		public async Task CreateLogEntryAsync(string message, string details, string level = "Error", 
			string clientIdentifier = AppBaseClient.Self)
		{
			CreateLogEntryRequest logEntry = new CreateLogEntryRequest
			{
				Level = level,
				Message = message,
				Details = details
			};
			await Client.CreateLogEntryAsync(clientIdentifier, logEntry).ConfigureAwait(false);
		}

		public async Task CreateTraceTelemetryAsync( CreateTraceTelemetryRequest createTraceTelemetryRequest,
			CancellationToken cancellationToken, string clientIdentifier = AppBaseClient.Self)
		{
				await Client.CreateTraceTelemetryAsync(clientIdentifier, createTraceTelemetryRequest, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Convenience overload in which the message becomes the request Title, so ("Door",
		/// "opened") sends Title Door and Details opened.
		/// </summary>
		public async Task CreateEventTelemetryAsync(string message, string details, 
			string clientIdentifier = AppBaseClient.Self)
		{
			var createEventTelemetryRequest = new CreateEventTelemetryRequest
			{
				Title = message,
				Details = details
			};
			await Client.CreateEventTelemetryAsync(clientIdentifier, createEventTelemetryRequest).ConfigureAwait(false);
		}

		public async Task CreateEventTelemetryAsync(CreateEventTelemetryRequest createEventTelemetryRequest,
			string clientIdentifier = AppBaseClient.Self)
		{
			await Client.CreateEventTelemetryAsync(clientIdentifier, createEventTelemetryRequest).ConfigureAwait(false);
		}



		/// <summary>
		/// The include value is passed straight to the service call, and it is "configuration"
		/// unless the caller names another.
		/// </summary>
		public async Task<GetClientDeviceDetailsResponse> GetClientDeviceDetailsAsync(
			string include = "configuration",
			string clientIdentifier = AppBaseClient.Self)
		{
			return await Client.GetClientDeviceDetailsAsync(clientIdentifier, include ).ConfigureAwait(false);
		}

		/// <summary>
		/// Always targets the calling client (Self); no identifier can be passed.
		/// </summary>
		public async Task UpdateSiteSelectionAsync( UpdateSiteSelection updateSiteSelection, CancellationToken cancellationToken)
		{
			await Client.UpdateSiteSelectionAsync(Self, updateSiteSelection, cancellationToken).ConfigureAwait(false);
		}

		public async Task AcknowledgeEventReceivedAsync(AcknowledgeEventNotificationReceived acknowledgeEventNotificationReceived,
			CancellationToken cancellationToken, string clientIdentifier = AppBaseClient.Self)
		{
			await Client.AcknowledgeEventReceivedAsync(clientIdentifier, acknowledgeEventNotificationReceived, cancellationToken).ConfigureAwait(false);
		}

		public async Task UpdateClientDeviceAsync( string deviceName, string phoneNumber, CancellationToken cancellationToken)
		{
			await Client.UpdateClientDeviceAsync(Self,
			new UpdateClientDeviceRequest
			{
				Name = deviceName,
				PhoneNumber = phoneNumber
			},
			cancellationToken).ConfigureAwait(false);
		}

	}
}
