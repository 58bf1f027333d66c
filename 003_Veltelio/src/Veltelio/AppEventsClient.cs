/*
 * Wraps the generated EventsClient for one site, forwarding journal, alarm history, active event,
 * event detail, rule description and site configuration requests to it. Every method awaits a
 * single call on the lazily built inner client with ConfigureAwait(false), so continuations do not
 * resume on the caller's context. Each method returns the inner result unchanged. Site-scoped
 * calls pass the inherited Self value as the site argument, while event-scoped calls take only the
 * event id.
 */
using Veltelio.UnityWebService.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Veltelio
{
    public class AppEventsClient : AppBaseClient
    {
        private EventsClient _client;
        private IWebClientCallback _webClient;

        /// <summary>
        /// Created on first access from the base URL and HTTP client held by the base class, then
        /// reused by every later call on this instance.
        /// </summary>
        private EventsClient Client => _client ??= new EventsClient(_apiBaseUrl, _httpClient);

        public AppEventsClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
        {
            _webClient = webClient;
        }

        public async Task<ICollection<JournalSiteConfigEntry>> GetJournalConfigAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Self is passed as the site argument, as in the other site-scoped calls here.
            return await Client.GetSiteJournalConfigAsync(Self, cancellationToken).ConfigureAwait(false);
        }

        public async Task CreateJournalEntryAsync(Guid eventId, CreateEventJournalEntryRequest createEventJournalEntryRequest, System.Threading.CancellationToken cancellationToken)
        {
            await Client.CreateJournalEntryAsync(eventId, createEventJournalEntryRequest, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetEventHistoryResponse> GetSiteHistoricEventsAsync(string performedByUserIdentifier, string zoneIdentifier, System.Threading.CancellationToken cancellationToken, int? pageNumber = 1, int? pageSize = 20)
        {
            // The category filter is fixed to a one-item list holding EventCategory.Alarm, so only
            // alarm history is requested. Page number and size default to 1 and 20, but an
            // explicit null is forwarded as null. The argument after the zone identifier is always
            // an empty string.
            return await Client.GetSiteHistoricEventsAsync(Self, 
                                                            new List<EventCategory> { EventCategory.Alarm }, 
                                                            pageNumber, 
                                                            pageSize, 
                                                            performedByUserIdentifier, 
                                                            zoneIdentifier, 
                                                            string.Empty, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetActiveAlarmsResponse> GetActiveEventsAsync(string include, System.Threading.CancellationToken cancellationToken)
        {
            // Not site-scoped: only the include string and token are forwarded, with include
            // passed through unchanged.
            return await Client.GetActiveEventsAsync(include, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetEventDetailsResponse> GetEventDetailsAsync(Guid eventId, string include, System.Threading.CancellationToken cancellationToken)
        {
            return await Client.GetEventDetailsAsync(eventId, include, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetEventRulesDescriptionResponse> GetEventRulesDescriptionAsync(Guid eventId, System.Threading.CancellationToken cancellationToken)
        {
            return await Client.GetEventRulesDescriptionAsync(eventId, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetSiteEventConfigResponse> GetSiteEventConfigAsync(System.Threading.CancellationToken cancellationToken)
        {
            return await Client.GetSiteEventConfigAsync(Self, cancellationToken).ConfigureAwait(false);
        }
    }
}
