/*
 * Builds a SIP session request from a call option and two device identifiers, sends it through a
 * lazily created SipCallsClient and returns the service's response.
 */
using Veltelio.UnityWebService.Client;
using System.Threading.Tasks;
using System.Threading;
using System;

namespace Veltelio
{
    public class AppSipCallsClient : AppBaseClient
    {
        private SipCallsClient _client;
        private IWebClientCallback _webClient;

        private SipCallsClient Client => _client ??= new SipCallsClient(_apiBaseUrl, _httpClient);

        public AppSipCallsClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
        {
            _webClient = webClient;
        }

        public async Task<CreateSipSessionRequest> CreateSipSessionAsync(CallOption callOption, CallCategory callCategory, string fromSipDeviceIdentifier, string toSipDeviceIdentifier, System.Threading.CancellationToken cancellationToken, bool? enableAudioOut = null)
        {
            // Audio-out uses enableAudioOut when it is given and otherwise falls back to the
            // option's TargetCanSendAudio. For example, null with TargetCanSendAudio true yields
            // true, while an explicit false yields false whatever the option says. Video-out
            // always comes from TargetCanSendVideo.
            var createSipSessionRequest = new CreateSipSessionRequest()
            {
                CallCategory = callCategory,
                FromSipDeviceIdentifier = fromSipDeviceIdentifier,
                ToSipDeviceIdentifier = toSipDeviceIdentifier,
                EnableAudioOut = enableAudioOut ?? callOption.TargetCanSendAudio,
                EnableVideoOut = callOption.TargetCanSendVideo
            };

            return await Client.CreateSipSessionAsync(createSipSessionRequest, cancellationToken).ConfigureAwait(false);
        }
    }
}
