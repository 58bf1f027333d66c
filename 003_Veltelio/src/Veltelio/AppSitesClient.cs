/*
 * Wraps the generated SitesClient for the current site: each method forwards to it with the
 * inherited Self as the site argument and returns the response as is.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    public class AppSitesClient : AppBaseClient
    {
        private SitesClient _client;
        private IWebClientCallback _webClient;

        private SitesClient Client => _client ??= new SitesClient(_apiBaseUrl, _httpClient);

        public AppSitesClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
        {
            _webClient = webClient;
        }

        public async Task<GetSiteDetailsResponse> GetSiteDetailsAsync(CancellationToken cancellationToken)
        {
            return await Client.GetDetailsAsync(Self, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetDevicesResponse> GetDevicesAsync(string equipmentFilter, bool? filterIsEquipped, string include, int? pageNumber, int? pageSize, CancellationToken cancellationToken)
        {
            // Paging and filter values go through untouched, including nulls, and the argument
            // after pageSize is always an empty string.
            return await Client.GetDevicesAsync(Self, equipmentFilter, filterIsEquipped, include, pageNumber, pageSize, string.Empty, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetSiteZonesResponse> GetZonesAsync(string include, string zoneFilter, CancellationToken cancellationToken)
        {
            // The zone type filter is fixed to a single ZoneType.Residence, so other zone types
            // are never requested, whatever zoneFilter holds.
            return await Client.GetZonesAsync(Self, zoneFilter, new[] { ZoneType.Residence }, include, cancellationToken).ConfigureAwait(false);
        }
    }
}
