/*
 * Lets callers start and end calls using plain option objects. Each method either builds a
 * CreateCallRequest or forwards the call id, then awaits the underlying CallsClient. That client
 * is created from the base class's URL and HTTP client on first use, and the same instance serves
 * every later request.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veltelio;
using Veltelio.SolbeRen.UnityWebService.Client.Extension;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    public class AppCallsClient : AppBaseClient
    {
        #region Properties

        private CallsClient _client;
        private IWebClientCallback _webClient;

        private CallsClient Client
        {
            get
            {
                if (_client == null) {
                    _client = new CallsClient(_apiBaseUrl, _httpClient);
                }
                return _client;
            }
        }
        #endregion Properties

        public AppCallsClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl) {
            _webClient = webClient;
        }

        public async Task<CreateCallResponse> CreatePhoneCallAsync(CallOption callOption, ImageMode videoOutMode, CancellationToken cancellationToken) {
            // Only the first category is sent. An empty Categories gives that type's default
            // value, and a null Categories throws before any request is made.
            var request = new CreateCallRequest() {
                CallCategory = callOption.Categories.FirstOrDefault(),
                Transport = callOption.Transport,
                CallType = callOption.Type,
                VideoOutMode = videoOutMode,
                PhoneNumber = callOption.Number,
                TargetId = callOption.TargetId,
                EnableAudioOut = callOption.TargetCanSendAudio,
                EnableVideoOut = callOption.TargetCanSendVideo
            };
            // ConfigureAwait(false) lets completion run without returning to the caller's
            // synchronization context.
            return await Client.CreateCallAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Dials the explicit number instead of callOption.Number. VideoOutMode and both audio and
        /// video out flags stay at the request's defaults.
        /// </summary>
        public async Task<CreateCallResponse> CreatePhoneCallAsync(CallOption callOption, string number, CancellationToken cancellationToken) {
            var request = new CreateCallRequest() {
                CallCategory = callOption.Categories.FirstOrDefault(),
                Transport = callOption.Transport,
                CallType = callOption.Type,
                PhoneNumber = number,
                TargetId = callOption.TargetId,
            };
            return await Client.CreateCallAsync(request, cancellationToken).ConfigureAwait(false);
        }

        public async Task DeleteCallAsync(Guid callId, CancellationToken cancellationToken) {
            await Client.DeleteCallAsync(callId, cancellationToken).ConfigureAwait(false);
        }
    }
}
