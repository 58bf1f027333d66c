/*
 * Exposes device assignment and detail lookups through a DevicesClient that is created on first
 * use from the base class's URL and HTTP client. The add and remove calls pass Self along with the
 * device identifier. The details call forwards the include string unchanged.
 */
using System;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Veltelio.SolbeRen.UnityWebService.Client.Extension;
using Veltelio.UnityWebService.Client;
using static Veltelio.App;

namespace Veltelio {
    public class AppDevicesClient : AppBaseClient {
        private DevicesClient _client;
        private IWebClientCallback _webClient;

        private DevicesClient Client {
            get {
                if (_client == null) {
                    _client = new DevicesClient(_apiBaseUrl, _httpClient);
                }
                return _client;
            }
        }

        public AppDevicesClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl) {
            _webClient = webClient;
        }

        /// <summary>
        /// allowReassign is forwarded as is, including null. This wrapper adds no checks or
        /// retries, so exceptions from DevicesClient reach the caller.
        /// </summary>
        public async Task AddDeviceToUserAsync(string deviceIdentifier, bool? allowReassign, CancellationToken cancellationToken) {
            await Client.AddDeviceToUserAsync(deviceIdentifier, Self, allowReassign, cancellationToken).ConfigureAwait(false);
        }

        public async Task RemoveDeviceFromUserAsync(string deviceIdentifier, CancellationToken cancellationToken) {
            await Client.RemoveDeviceFromUserAsync(deviceIdentifier, Self, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the response produced by DevicesClient without changing it.
        /// </summary>
        public async Task<GetDeviceDetailsResponse> GetDeviceDetailsAsync(string deviceIdentifier, string include, CancellationToken cancellationToken) {
            return await Client.GetDeviceDetailsAsync(deviceIdentifier, include, cancellationToken).ConfigureAwait(false);
        }
    }
}
