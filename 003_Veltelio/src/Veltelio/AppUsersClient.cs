/*
 * Wraps a generated UsersClient for the app, built lazily from the base class's URL and HTTP
 * client and reused for every call. Most methods supply Self as a user id and pass the remaining
 * arguments straight through to the service. A few reshape results: the argument-less
 * GetUserDetailsAsync flattens profile and billing address into a string dictionary,
 * GetProjectsAsync converts projects with Project.MakeOldProjects, and
 * GetRelativesAvailabilityAsync makes one availability request per relative in sequence.
 */
using Newtonsoft.Json;
using Veltelio.UnityWebService.Client;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Veltelio
{
    public class AppUsersClient : AppBaseClient
    {
        private UsersClient _client;
        private IWebClientCallback _webClient;
        /// <summary>
        /// Created on first access and reused afterwards, so all methods on this instance share one
        /// UsersClient.
        /// </summary>
        private UsersClient Client
        {
            get
            {
                if (_client == null)
                {
                    _client = new UsersClient(_apiBaseUrl, _httpClient);
                }
                return _client;
            }
        }

        public AppUsersClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
        {
            _webClient = webClient;
        }

        public async Task<Dictionary<string, string>> GetUserDetailsAsync()
        {
            // Stays empty when the service returns no user, so callers get an empty dictionary
            // rather than null.
            var dict = new Dictionary<string, string>();

            GetUserDetailsResponse user = await Client.GetUserDetailsAsync(userId: Self, include: "address", CancellationToken.None);
            if (user != null)
            {
                // Every key is added even when its value is null, because the ?. chains turn a
                // missing name or billing address into a null entry instead of skipping it. Add
                // would throw only on a repeated key, which these fixed keys avoid.
                dict.Add("UserIdKey", user.UserId.ToString());
                dict.Add("NameKey", user.Name?.ToString());
                dict.Add("UserNameKey", user.Username?.ToString());
                dict.Add("EmailAddressKey", user.EmailAddress?.ToString());
                dict.Add("LanguageCodeKey", user.LanguageCode?.ToString());
                dict.Add("PhoneNumberKey", user.PhoneNumber?.ToString());
                dict.Add("AddressLine1Key", user.BillingAddress?.AddressLine1?.ToString());
                dict.Add("AddressLine2Key", user.BillingAddress?.AddressLine2?.ToString());
                dict.Add("PostalCodeKey", user.BillingAddress?.PostalCode?.ToString());
                dict.Add("PostalAreaKey", user.BillingAddress?.PostalArea?.ToString());
                dict.Add("CountryKey", user.BillingAddress?.Country?.ToString());
            }
            return dict;
        }

        public async Task<IEnumerable<Project>> GetProjectsAsync(string siteId, bool installerProjectsOnly = false)
        {
            // default(ProjectPermission?) is null, so no permission value is passed to the
            // service.
            var projectsResponse = await Client.GetUserProjectsAsync(Self, "controllers", installerProjectsOnly, siteId, default(ProjectPermission?));
            return Project.MakeOldProjects(projectsResponse.Projects);
        }

        /// <summary>
        /// Gets user details from web service for currently logged in user or provided user id
        /// </summary>
        /// <param name="include"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<GetUserDetailsResponse> GetUserDetailsAsync(string include, CancellationToken cancellationToken, string userId = null)
        {
            // A null userId falls back to Self. Unlike the argument-less overload, this returns
            // the raw response and lets the caller choose include and cancellation.
            return await Client.GetUserDetailsAsync(userId: userId ?? Self, include: include, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets site information for currently logged in user
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<GetUserSiteInfoResponse> GetUserSiteInfoAsync(CancellationToken cancellationToken)
        {
            return await Client.GetUserSiteInfoAsync(userId: Self, currentUserId: Self, include: "zones, access", cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetRelativeNotificationRuleResponse> GetResidentRelativeNotificationRuleAsync(Guid residentId, string relativeUserId, CancellationToken cancellationToken)
        {
            return await Client.GetResidentRelativeNotificationRuleAsync(relativeUserId: relativeUserId, residentId: residentId, cancellationToken).ConfigureAwait(false);
        }

        public async Task<List<GetUserAvailabilityResponse>> GetRelativesAvailabilityAsync(ICollection<ResidentRelativeEntry> relatives, CancellationToken cancellationToken)
        {
            var availabilities = new List<GetUserAvailabilityResponse>();
            // Requests run one after another, not in parallel, so total time grows with the number
            // of relatives. Null responses are dropped, so the list can be shorter than relatives
            // and its positions need not match the input. An empty collection makes no calls and
            // returns an empty list.
            foreach (var r in relatives)
            {
                var availability = await Client.GetUserAvailabilityAsync(r.UserId.ToString(), cancellationToken).ConfigureAwait(false);
                if (availability != null)
                    availabilities.Add(availability);
            }

            return availabilities;
        }

        public async Task SetResidentRelativeNotificationRuleAsync(string relativeUserId, Guid residentId, RelativeRule relativeRule, CancellationToken cancellationToken)
        {
            await Client.SetResidentRelativeNotificationRuleAsync(relativeUserId: relativeUserId, residentId: residentId, relativeRule: relativeRule, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetUserAvailabilityResponse> GetUserAvailabilityAsync(CancellationToken cancellationToken)
        {
            return await Client.GetUserAvailabilityAsync(userId: Self, cancellationToken).ConfigureAwait(false);
        }

        public async Task<AvailabilitySettings> SetUserAvailabilityAsync(bool isEnabled, DateTime? awayUntilUtc, CancellationToken cancellationToken)
        {
            // Enabled maps to Present and disabled to Away. FromUtc is today's local midnight
            // converted to UTC; with a local offset of +02:00 it becomes 22:00 UTC on the previous
            // day. A null awayUntilUtc leaves ToUtc null.
            var availability = new AvailabilitySettings
            {
                Availability = isEnabled ? Availability.Present : Availability.Away,
                FromUtc = DateTime.Today.ToUniversalTime(),
                ToUtc = awayUntilUtc
            };

            await Client.SetUserAvailabilityAsync(userId: Self, availability: availability, cancellationToken).ConfigureAwait(false);

            // Returns the settings built here, not a value read back from the service.
            return availability;
        }

        public async Task<ICollection<ResidentRelativeEntry>> GetRelativeResidentRelativesAsync(Guid residentUserId, CancellationToken cancellationToken)
        {
            // Both availability and the notification rule are requested for each relative in one
            // call.
            return await Client.GetResidentRelativesAsync(userId: Self, residentUserId: residentUserId, include: "availability,notificationrule", cancellationToken).ConfigureAwait(false);
        }

        public async Task<ICollection<CallOption>> GetResidentCallOptionsAsync(Guid residentUserId, CancellationToken cancellationToken)
        {
            return await Client.GetResidentCallOptionsAsync(userId: Self, residentUserId: residentUserId, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetSiteEmployeesResponse> GetSiteEmployeesAsync(string include, int? pageNumber, int? pageSize, IEnumerable<ClientType> filterLoggedIntoClientTypes, CancellationToken cancellationToken)
        {
            // searchTerm is fixed to an empty string, unlike GetSiteResidentsAsync, which takes
            // one from the caller.
            return await Client.GetSiteEmployeesAsync(userId: Self, include: include, pageNumber: pageNumber, pageSize: pageSize, searchTerm: string.Empty, filterLoggedIntoClientTypes: filterLoggedIntoClientTypes, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetSiteResidentsResponse> GetSiteResidentsAsync(string include, int? pageNumber, int? pageSize, string searchTerm, CancellationToken cancellationToken)
        {
            // includeResidents is always "primaryzone", whatever include the caller passes.
            return await Client.GetSiteResidentsAsync(userId: Self, include: include, includeResidents: "primaryzone", pageNumber: pageNumber, pageSize: pageSize, searchTerm: searchTerm, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetUserSiteActionOptionsResponse> GetUserSiteActionsAsync(string userId, string include,
            CancellationToken cancellationToken)
        {
            // The target userId comes from the caller while Self fills currentUserId, unlike
            // GetUserSiteInfoAsync, which uses Self for both.
            return await Client.GetUserSiteActionsAsync(userId: userId, currentUserId: Self, include: include, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetUserMySiteInfoResponse> GetMySiteInfoAsync(string include,
            CancellationToken cancellationToken)
        {
            // No user id is passed here; only include and the token are forwarded.
            return await Client.GetMySiteInfoAsync(include, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetUserIndoorPositionResponse> GetUserIndoorPositionAsync(string userIdentifier, CancellationToken cancellationToken)
        {
            // The caller's identifier goes first and Self second, both forwarded unchanged.
            return await Client.GetUserIndoorPositionAsync(userIdentifier, Self, cancellationToken).ConfigureAwait(false);
        }
    }
}
