/*
 * Wraps the generated ZonesClient for per-zone requests: image, display information, residents,
 * call options and details. Each method takes a zone id and forwards it to the lazily built inner
 * client. Only the image call reshapes the result, turning the returned stream into a byte array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Veltelio.UnityWebService.Client;
using Xamarin.Essentials;

namespace Veltelio
{
    public class AppZonesClient : AppBaseClient
    {
        private ZonesClient _client;
        private IWebClientCallback _webClient;

        private ZonesClient Client => _client ??= new ZonesClient(_apiBaseUrl, _httpClient);

        public AppZonesClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
        {
            _webClient = webClient;
        }

        public async Task<byte[]> GetZoneImageAsync(Guid zoneId, CancellationToken cancellationToken)
        {
            var image = await Client.GetZoneImageAsync(zoneId, cancellationToken).ConfigureAwait(false);

            // A null response is passed on as null rather than as an empty array, so callers must
            // check for it.
            if (image == null)
                return null;

            // The whole stream is buffered in memory and then copied out by ToArray, so the image
            // is briefly held twice.
            using (var ms = new MemoryStream())
            {
                await image.Stream.CopyToAsync(ms).ConfigureAwait(false);
                return ms.ToArray();
            }
        }

        public async Task<string> GetZoneDisplayInformationAsync(Guid zoneId, CancellationToken cancellationToken)
        {
            var displayInformation = await Client.GetZoneDisplayInformationAsync(zoneId, cancellationToken).ConfigureAwait(false);

            return displayInformation;
        }

        public async Task<ICollection<GetZoneResidentItem>> GetResidentsAsync(Guid zoneId, CancellationToken cancellationToken)
        {
            return await Client.GetResidentsAsync(zoneId, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ICollection<CallOption>> GetCallOptionsAsync(Guid zoneId, CancellationToken cancellationToken)
        {
            // The second argument is fixed to false for every call from this wrapper.
            return await Client.GetCallOptionsAsync(zoneId, false, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetZoneDetailsResponse> GetZoneDetailsAsync(Guid zoneId, string include, CancellationToken cancellationToken)
        {
            return await Client.GetZoneDetailsAsync(zoneId, include, cancellationToken).ConfigureAwait(false);
        }
    }
}
