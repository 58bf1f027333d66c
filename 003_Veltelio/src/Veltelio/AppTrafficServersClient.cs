/*
 * Thin wrapper that lazily builds a TrafficServersClient from the base URL and HTTP client and
 * forwards the traffic server list request to it.
 */
using Veltelio.UnityWebService.Client;
using System.Threading.Tasks;
using System.Threading;

namespace Veltelio
{
    public class AppTrafficServersClient : AppBaseClient
    {
        private TrafficServersClient _client;
        private IWebClientCallback _webClient;
        private TrafficServersClient Client => _client ??= new TrafficServersClient(_apiBaseUrl, _httpClient);

        public AppTrafficServersClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
        {
            _webClient = webClient;
        }
        public async Task<GetTrafficServerListResponse> GetTrafficServerListAsync(bool? allTenants, CancellationToken cancellationToken)
        {
            // allTenants is forwarded as given, including null, and unlike the site-scoped
            // wrappers no Self argument is added.
            return await Client.GetTrafficServerListAsync(allTenants, cancellationToken).ConfigureAwait(false);
        }
    }
}
