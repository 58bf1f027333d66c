/*
 * Builds typed HTTP clients for the web service's v1 routes, one class per resource, where each
 * method turns its arguments into a relative path, an optional JSON body and a list of named query
 * values. All of them funnel into the shared base: BuildUrl assembles the address, and
 * SendRequestAsync sends it through the injected IVeltelioHttpClient with headers-only completion.
 * One of three result paths then checks the status: SendAsync without a result, SendAsync<T> with
 * JSON deserialization, or GetFileAsync, which hands back the open stream. Failures become
 * ApiException through CreateExceptionAsync, and the only state is each instance's base URL and
 * HTTP client plus one static serializer settings object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Veltelio.UnityWebService.Client
{
	/// <summary>
	/// What every generated client shares. A request goes to BaseUrl + "/" + path, with the query
	/// parameters that are not null (a collection gives one parameter per item; enums go as
	/// integers, dates in ISO 8601) and the body as JSON. A call with a result expects 200 and
	/// throws ApiException for any other status, 204 included; a call without a result accepts
	/// any 2xx.
	/// </summary>
	public abstract class UnityWebServiceClientBase
	{
		/// <summary>
		/// Default Newtonsoft settings, created once and shared by every client instance and every
		/// call, both for serializing request bodies and for deserializing 200 responses; changing
		/// them here changes the wire format of all routes at once.
		/// </summary>
		private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings();

		/// <summary>
		/// The transport every request of this instance goes through; it is set in the constructor,
		/// is readonly, and is shared by all calls made on that client.
		/// </summary>
		private readonly IVeltelioHttpClient _httpClient;

		/// <summary>
		/// Stores both arguments as given, without checks; a trailing slash on baseUrl is tolerated
		/// because BuildUrl trims it on every call.
		/// </summary>
		protected UnityWebServiceClientBase(string baseUrl, IVeltelioHttpClient httpClient)
		{
			BaseUrl = baseUrl;
			_httpClient = httpClient;
		}

		/// <summary>
		/// Kept untrimmed; because BuildUrl strips trailing slashes, "svc/api/" and "svc/api"
		/// produce the same request addresses.
		/// </summary>
		public string BaseUrl { get; }

		/// <summary>
		/// Makes one path segment from a route value by formatting it with the invariant culture
		/// and then percent-escaping it, so an identifier like "a/b c" becomes "a%2Fb%20c" and
		/// stays a single segment instead of adding a level to the route. A null value formats to
		/// an empty string, which leaves an empty segment between the slashes.
		/// </summary>
		private protected static string Segment(object value)
		{
			return Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Result-less calls: on success the response is disposed without its body being read, so a
		/// 204 or any other 2xx completes the task; only a non-success status reads the body, and
		/// it goes into the thrown exception.
		/// </summary>
		private protected async Task SendAsync(HttpMethod method, string path, object body, CancellationToken cancellationToken, params (string Name, object Value)[] query)
		{
			using (var response = await SendRequestAsync(method, path, body, cancellationToken, query).ConfigureAwait(false))
			{
				if (!response.IsSuccessStatusCode)
				{
					// The exception, body included, is built before the using block ends, because
					// the body can no longer be read once the response is disposed.
					throw await CreateExceptionAsync(response).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Calls with a result: the status must be exactly 200, after which the whole body is read
		/// as text and parsed as JSON into T with the shared settings. Because the body is parsed
		/// as JSON, a string result (T = string) must arrive as a JSON string literal, quotes
		/// included.
		/// </summary>
		private protected async Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken, params (string Name, object Value)[] query)
		{
			using (var response = await SendRequestAsync(method, path, body, cancellationToken, query).ConfigureAwait(false))
			{
				if ((int)response.StatusCode != 200)
				{
					throw await CreateExceptionAsync(response).ConfigureAwait(false);
				}
				// The body is fully buffered as a string before parsing, and the response is
				// disposed only after the deserialized value has been produced.
				return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), _settings);
			}
		}

		/// <summary>
		/// Downloads: unlike the two SendAsync overloads, this method does not wrap the response in
		/// using, because its content stream is handed out still open. With headers-only completion
		/// that stream reads from the live connection, and disposing the response would close it.
		/// </summary>
		private protected async Task<FileResponse> GetFileAsync(string path, CancellationToken cancellationToken, params (string Name, object Value)[] query)
		{
			var response = await SendRequestAsync(HttpMethod.Get, path, null, cancellationToken, query).ConfigureAwait(false);
			if ((int)response.StatusCode != 200)
			{
				// The response is disposed here only on failure, after its body has been read into
				// the exception.
				using (response)
				{
					throw await CreateExceptionAsync(response).ConfigureAwait(false);
				}
			}
			// The response and its stream are passed on together to the FileResponse instead of
			// being disposed; the status passed is 200 because every other status was rejected
			// above.
			return new FileResponse(200, await response.Content.ReadAsStreamAsync().ConfigureAwait(false), response);
		}

		/// <summary>
		/// Creates the request, attaches a JSON body only when one is given, and sends it with
		/// ResponseHeadersRead, so the returned task completes as soon as the headers arrive and
		/// the body is left for the caller to read or stream. A null body means no content at all,
		/// which is how the GET routes and the body-less POST, PUT and DELETE calls go out.
		/// </summary>
		private async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string path, object body, CancellationToken cancellationToken, (string Name, object Value)[] query)
		{
			// Disposing the request once the send returns leaves the response, which the callers
			// read afterwards, untouched.
			using (var request = new HttpRequestMessage(method, BuildUrl(path, query)))
			{
				if (body != null)
				{
					// Bodies are serialized with the shared settings; a collection argument such
					// as a list of push registrations becomes a JSON array.
					request.Content = new StringContent(JsonConvert.SerializeObject(body, _settings), Encoding.UTF8, "application/json");
				}
				// Accept is set to JSON on every request, file downloads included.
				request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				return await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Joins base and path with exactly one slash and appends the query values in argument
		/// order. For example, base "svc/api/", path "v1/users/u1/projects" and values include="a
		/// b", installerProjectsOnly=true, siteId=null give
		/// "svc/api/v1/users/u1/projects?include=a%20b&amp;installerProjectsOnly=true". Paths are
		/// passed without a leading slash, since one there would produce a double slash.
		/// </summary>
		private string BuildUrl(string path, (string Name, object Value)[] query)
		{
			var url = new StringBuilder(BaseUrl.TrimEnd('/')).Append('/').Append(path);
			// The separator changes from '?' to '&' only after a pair has been written, so when
			// every value is null no '?' is added at all.
			var separator = '?';
			foreach (var (name, value) in query)
			{
				// A non-string collection expands into one pair per item under the same name, so
				// metrics [g1, g2] gives "metrics=g1&metrics=g2". String is excluded because it is
				// itself enumerable and would otherwise split into characters. Anything else, null
				// included, becomes a one-element sequence.
				var items = value is IEnumerable values && !(value is string) ? values.Cast<object>() : new[] { value };
				// Nulls are dropped here, whether the whole argument is null or only items inside
				// a collection, so an empty or all-null collection adds nothing; an empty string
				// is not null and still yields "name=".
				foreach (var item in items.Where(i => i != null))
				{
					// Both name and value are percent-escaped, so an '&', '=' or '+' inside a
					// search term or e-mail address arrives as data rather than splitting or
					// altering the query.
					url.Append(separator).Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(ToQueryValue(item)));
					separator = '&';
				}
			}
			return url.ToString();
		}

		/// <summary>
		/// Formats one query value with the invariant culture, so the URL does not depend on the
		/// machine's locale.
		/// </summary>
		private static string ToQueryValue(object value)
		{
			switch (value)
			{
				// Handled before the default case because Convert.ToString gives "True"/"False";
				// lower case is written instead.
				case bool b:
					return b ? "true" : "false";
				case DateTime d:
					// The round-trip "o" format keeps fractional seconds and the Kind: a UTC value
					// ends in "Z", a local one carries its offset, and an unspecified one has
					// neither.
					return d.ToString("o", CultureInfo.InvariantCulture);
				case Enum e:
					// Enums are sent as their numeric value rather than their name, so a member
					// with value 2 goes as "2". Going through long covers every underlying integer
					// type, but a ulong-based value above long.MaxValue throws an
					// OverflowException.
					return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				default:
					// Everything else, such as Guid (hyphenated "D" form), int and long, uses its
					// invariant string form.
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Builds the exception for an unexpected status without throwing it. The message carries
		/// the numeric code, for example "(404)", and the exception also gets the status, the body
		/// text (null when there is no content) and the response headers. Only response headers are
		/// copied; content headers such as Content-Type live in a separate collection and are not
		/// included.
		/// </summary>
		private static async Task<ApiException> CreateExceptionAsync(HttpResponseMessage response)
		{
			var status = (int)response.StatusCode;
			var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			return new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, text,
				response.Headers.ToDictionary(h => h.Key, h => h.Value), null);
		}
	}

	/// <summary>
	/// Client-scoped routes under v1/clients/{clientIdentifier}, with the identifier escaped as one
	/// segment. The methods here that take no CancellationToken pass default, so those calls cannot
	/// be cancelled.
	/// </summary>
	public class ClientsClient : UnityWebServiceClientBase
	{
		public ClientsClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task CreateLogEntryAsync(string clientIdentifier, CreateLogEntryRequest request)
			=> SendAsync(HttpMethod.Post, $"v1/clients/{Segment(clientIdentifier)}/logs", request, default);

		public Task CreateTraceTelemetryAsync(string clientIdentifier, CreateTraceTelemetryRequest request, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Post, $"v1/clients/{Segment(clientIdentifier)}/telemetry/traces", request, cancellationToken);

		public Task CreateEventTelemetryAsync(string clientIdentifier, CreateEventTelemetryRequest request)
			=> SendAsync(HttpMethod.Post, $"v1/clients/{Segment(clientIdentifier)}/telemetry/events", request, default);

		/// <summary>
		/// A null include is left out of the query, so the route is then called with no include
		/// parameter at all.
		/// </summary>
		public Task<GetClientDeviceDetailsResponse> GetClientDeviceDetailsAsync(string clientIdentifier, string include)
			=> SendAsync<GetClientDeviceDetailsResponse>(HttpMethod.Get, $"v1/clients/{Segment(clientIdentifier)}/device", null, default, ("include", include));

		public Task UpdateSiteSelectionAsync(string clientIdentifier, UpdateSiteSelection request, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Put, $"v1/clients/{Segment(clientIdentifier)}/siteselection", request, cancellationToken);

		public Task AcknowledgeEventReceivedAsync(string clientIdentifier, AcknowledgeEventNotificationReceived request, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Put, $"v1/clients/{Segment(clientIdentifier)}/eventreceived", request, cancellationToken);

		public Task UpdateClientDeviceAsync(string clientIdentifier, UpdateClientDeviceRequest request, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Put, $"v1/clients/{Segment(clientIdentifier)}/device", request, cancellationToken);

		/// <summary>
		/// The registrations go out as a JSON array body.
		/// </summary>
		public Task RegisterPushNotificationAsync(string clientIdentifier, IEnumerable<ClientPushRegistration> registrations)
			=> SendAsync(HttpMethod.Post, $"v1/clients/{Segment(clientIdentifier)}/pushnotification", registrations, default);

		public Task<GetClientConfigurationResponse> GetClientConfigurationAsync(string clientIdentifier)
			=> SendAsync<GetClientConfigurationResponse>(HttpMethod.Get, $"v1/clients/{Segment(clientIdentifier)}/configuration", null, default);

		public Task<GetClientSoftwareUpdateResponse> GetSoftwareUpdateAsync(string clientIdentifier, CancellationToken cancellationToken = default)
			=> SendAsync<GetClientSoftwareUpdateResponse>(HttpMethod.Get, $"v1/clients/{Segment(clientIdentifier)}/softwareupdate", null, cancellationToken);

		/// <summary>
		/// A POST with no body: no content is attached, yet a 200 with a JSON body is required for
		/// the result.
		/// </summary>
		public Task<RegisterClientForSipResponse> RegisterForSipAsync(string clientIdentifier)
			=> SendAsync<RegisterClientForSipResponse>(HttpMethod.Post, $"v1/clients/{Segment(clientIdentifier)}/sip", null, default);

		public Task UnregisterFromSipAsync(string clientIdentifier)
			=> SendAsync(HttpMethod.Delete, $"v1/clients/{Segment(clientIdentifier)}/sip", null, default);

		/// <summary>
		/// Same route and body as ReportStatusPUTAsync; only the HTTP verb differs, and only the
		/// PUT variant takes a cancellation token.
		/// </summary>
		public Task ReportStatusPOSTAsync(string clientIdentifier, ReportStatusRequest request)
			=> SendAsync(HttpMethod.Post, $"v1/clients/{Segment(clientIdentifier)}/status", request, default);

		public Task ReportStatusPUTAsync(string clientIdentifier, ReportStatusRequest request, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Put, $"v1/clients/{Segment(clientIdentifier)}/status", request, cancellationToken);
	}

	/// <summary>
	/// Token routes; the two create calls post the same request type to different paths and expect
	/// the same response type.
	/// </summary>
	public class TokensClient : UnityWebServiceClientBase
	{
		public TokensClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<CreateTokenResponse> CreateTokenAsync(CreateTokenRequest request)
			=> SendAsync<CreateTokenResponse>(HttpMethod.Post, "v1/tokens", request, default);

		public Task<CreateTokenResponse> CreateDeviceModuleTokenAsync(CreateTokenRequest request)
			=> SendAsync<CreateTokenResponse>(HttpMethod.Post, "v1/tokens/clientdevice", request, default);

		/// <summary>
		/// Deletion accepts any 2xx, so an empty 204 answer completes normally.
		/// </summary>
		public Task DeleteTokenAsync(string tokenId)
			=> SendAsync(HttpMethod.Delete, $"v1/tokens/{Segment(tokenId)}", null, default);
	}

	/// <summary>
	/// User routes, mostly keyed by a user identifier escaped as one path segment; optional filters
	/// go in the query and are left out when null.
	/// </summary>
	public class UsersClient : UnityWebServiceClientBase
	{
		public UsersClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<GetUserDetailsResponse> GetUserDetailsAsync(string userId, string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetUserDetailsResponse>(HttpMethod.Get, $"v1/users/{Segment(userId)}", null, cancellationToken, ("include", include));

		/// <summary>
		/// installerProjectsOnly is sent as "true"/"false" and permission, an enum, as its number;
		/// each is omitted when null.
		/// </summary>
		public Task<GetUserProjectsResponse> GetUserProjectsAsync(string userId, string include, bool? installerProjectsOnly, string siteId, ProjectPermission? permission = null)
			=> SendAsync<GetUserProjectsResponse>(HttpMethod.Get, $"v1/users/{Segment(userId)}/projects", null, default,
				("include", include), ("installerProjectsOnly", installerProjectsOnly), ("siteId", siteId), ("permission", permission));

		public Task<GetUserSiteInfoResponse> GetUserSiteInfoAsync(string userId, string currentUserId, string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetUserSiteInfoResponse>(HttpMethod.Get, $"v1/users/{Segment(userId)}/siteinfo", null, cancellationToken, ("currentUserId", currentUserId), ("include", include));

		public Task<GetRelativeNotificationRuleResponse> GetResidentRelativeNotificationRuleAsync(string relativeUserId, Guid residentId, CancellationToken cancellationToken = default)
			=> SendAsync<GetRelativeNotificationRuleResponse>(HttpMethod.Get, $"v1/users/{Segment(relativeUserId)}/residentrelativenotificationrule", null, cancellationToken, ("residentId", residentId));

		public Task<GetUserAvailabilityResponse> GetUserAvailabilityAsync(string userId, CancellationToken cancellationToken = default)
			=> SendAsync<GetUserAvailabilityResponse>(HttpMethod.Get, $"v1/users/{Segment(userId)}/availability", null, cancellationToken);

		/// <summary>
		/// A PUT without a body: both residentId and relativeRule travel in the query, formatted by
		/// ToQueryValue.
		/// </summary>
		public Task SetResidentRelativeNotificationRuleAsync(string relativeUserId, Guid residentId, RelativeRule relativeRule, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Put, $"v1/users/{Segment(relativeUserId)}/residentrelativenotificationrule", null, cancellationToken, ("residentId", residentId), ("relativeRule", relativeRule));

		public Task SetUserAvailabilityAsync(string userId, AvailabilitySettings availability, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Put, $"v1/users/{Segment(userId)}/availability", availability, cancellationToken);

		public Task<ICollection<ResidentRelativeEntry>> GetResidentRelativesAsync(string userId, Guid residentUserId, string include, CancellationToken cancellationToken = default)
			=> SendAsync<ICollection<ResidentRelativeEntry>>(HttpMethod.Get, $"v1/users/{Segment(userId)}/residentrelatives", null, cancellationToken, ("residentUserId", residentUserId), ("include", include));

		public Task<ICollection<CallOption>> GetResidentCallOptionsAsync(string userId, Guid residentUserId, CancellationToken cancellationToken = default)
			=> SendAsync<ICollection<CallOption>>(HttpMethod.Get, $"v1/users/{Segment(userId)}/residentcalloptions", null, cancellationToken, ("residentUserId", residentUserId));

		/// <summary>
		/// Paging and search are optional query values; the client-type filter repeats its name
		/// once per entry, each written as the enum's number.
		/// </summary>
		public Task<GetSiteEmployeesResponse> GetSiteEmployeesAsync(string userId, string include, int? pageNumber, int? pageSize, string searchTerm,
			IEnumerable<ClientType> filterLoggedIntoClientTypes, CancellationToken cancellationToken = default)
			=> SendAsync<GetSiteEmployeesResponse>(HttpMethod.Get, $"v1/users/{Segment(userId)}/siteemployees", null, cancellationToken, ("include", include),
				("pageNumber", pageNumber), ("pageSize", pageSize), ("searchTerm", searchTerm), ("filterLoggedIntoClientTypes", filterLoggedIntoClientTypes));

		public Task<GetSiteResidentsResponse> GetSiteResidentsAsync(string userId, string include, string includeResidents, int? pageNumber, int? pageSize, string searchTerm,
			CancellationToken cancellationToken = default)
			=> SendAsync<GetSiteResidentsResponse>(HttpMethod.Get, $"v1/users/{Segment(userId)}/siteresidents", null, cancellationToken, ("include", include),
				("includeResidents", includeResidents), ("pageNumber", pageNumber), ("pageSize", pageSize), ("searchTerm", searchTerm));

		public Task<GetUserSiteActionOptionsResponse> GetUserSiteActionsAsync(string userId, string currentUserId, string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetUserSiteActionOptionsResponse>(HttpMethod.Get, $"v1/users/{Segment(userId)}/siteactions", null, cancellationToken, ("currentUserId", currentUserId), ("include", include));

		/// <summary>
		/// A fixed path with no user segment, so the only variable part is the optional include.
		/// </summary>
		public Task<GetUserMySiteInfoResponse> GetMySiteInfoAsync(string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetUserMySiteInfoResponse>(HttpMethod.Get, "v1/users/mysiteinfo", null, cancellationToken, ("include", include));

		public Task<GetUserIndoorPositionResponse> GetUserIndoorPositionAsync(string userIdentifier, string currentUserId, CancellationToken cancellationToken = default)
			=> SendAsync<GetUserIndoorPositionResponse>(HttpMethod.Get, $"v1/users/{Segment(userIdentifier)}/indoorposition", null, cancellationToken, ("currentUserId", currentUserId));

		public Task UpdateAddressAsync(string userId, UpdateAddressRequest request)
			=> SendAsync(HttpMethod.Put, $"v1/users/{Segment(userId)}/address", request, default);

		/// <summary>
		/// The new value goes in an escaped query parameter, not a body; a null value drops the
		/// parameter, so the PUT is sent with neither.
		/// </summary>
		public Task UpdatePhoneNumberAsync(string userId, string phoneNumber)
			=> SendAsync(HttpMethod.Put, $"v1/users/{Segment(userId)}/phonenumber", null, default, ("phoneNumber", phoneNumber));

		/// <summary>
		/// Same query-only pattern as UpdatePhoneNumberAsync, with the name escaped as data.
		/// </summary>
		public Task UpdateNameAsync(string userId, string name)
			=> SendAsync(HttpMethod.Put, $"v1/users/{Segment(userId)}/name", null, default, ("name", name));

		public Task UpdateEmailAsync(string userId, string email)
			=> SendAsync(HttpMethod.Put, $"v1/users/{Segment(userId)}/email", null, default, ("email", email));

		public Task UpdatePasswordAsync(string userId, UpdateUserPasswordRequest request)
			=> SendAsync(HttpMethod.Put, $"v1/users/{Segment(userId)}/password", request, default);
	}

	/// <summary>
	/// Project routes keyed by a Guid that is interpolated directly; its hyphenated hex form needs
	/// no escaping, which is why these paths skip Segment while string identifiers go through it.
	/// </summary>
	public class ProjectsClient : UnityWebServiceClientBase
	{
		public ProjectsClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<GetProjectDetailsResponse> GetProjectDetailsAsync(Guid projectId, string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetProjectDetailsResponse>(HttpMethod.Get, $"v1/projects/{projectId}", null, cancellationToken, ("include", include));

		public Task<GetProjectFunctionsResponse> GetProjectFunctionsAsync(Guid projectId, Guid? zoneId = null)
			=> SendAsync<GetProjectFunctionsResponse>(HttpMethod.Get, $"v1/projects/{projectId}/functions", null, default, ("zoneId", zoneId));

		public Task<GetProjectEventParametersResponse> GetProjectEventParametersAsync(Guid projectId, Guid? zoneId, bool? isLocal, CancellationToken cancellationToken = default)
			=> SendAsync<GetProjectEventParametersResponse>(HttpMethod.Get, $"v1/projects/{projectId}/eventparameters", null, cancellationToken, ("zoneId", zoneId), ("isLocal", isLocal));

		public Task<ICollection<ProjectUserAccessItem>> GetUsersProjectRolesAsync(Guid projectId)
			=> SendAsync<ICollection<ProjectUserAccessItem>>(HttpMethod.Get, $"v1/projects/{projectId}/usersprojectroles", null, default);

		/// <summary>
		/// The target user goes in the query, and the role changes go in the body.
		/// </summary>
		public Task UpdateUserProjectRolesAsync(Guid projectId, Guid userId, UpdateUserProjectRolesRequest request)
			=> SendAsync(HttpMethod.Put, $"v1/projects/{projectId}/userprojectroles", request, default, ("userId", userId));

		public Task CreateUserInvitationAsync(Guid projectId, CreateProjectInvitationRequest request)
			=> SendAsync(HttpMethod.Post, $"v1/projects/{projectId}/userinvitation", request, default);

		public Task<ICollection<GetProjectInvitationItem>> GetUserInvitationsAsync(Guid projectId)
			=> SendAsync<ICollection<GetProjectInvitationItem>>(HttpMethod.Get, $"v1/projects/{projectId}/userinvitations", null, default);

		public Task DeleteUserInvitationAsync(Guid projectId, long invitationId)
			=> SendAsync(HttpMethod.Delete, $"v1/projects/{projectId}/userinvitation", null, default, ("invitationId", invitationId));

		public Task<GetDevicesResponse> GetDevicesAsync(Guid projectId, string include)
			=> SendAsync<GetDevicesResponse>(HttpMethod.Get, $"v1/projects/{projectId}/devices", null, default, ("include", include));

		public Task<ProjectModelDto> GetProjectSetupAsync(Guid projectId)
			=> SendAsync<ProjectModelDto>(HttpMethod.Get, $"v1/projects/{projectId}/setup", null, default);

		/// <summary>
		/// buildProject is optional and null leaves it out of the query; the response must be a 200
		/// with a JSON body.
		/// </summary>
		public Task<UpdateProjectResultDto> UpdateProjectSetupAsync(Guid projectId, ProjectModelDto project, bool? buildProject)
			=> SendAsync<UpdateProjectResultDto>(HttpMethod.Put, $"v1/projects/{projectId}/setup", project, default, ("buildProject", buildProject));

		/// <summary>
		/// The route of the hand-written file downloads (Gui.cs, CustomLightScene.cs).
		/// </summary>
		public Task<FileResponse> GetProjectFileAsync(Guid projectId, string fileName, string guiId)
			=> GetFileAsync($"v1/projects/{projectId}/files/{Segment(fileName)}", default, ("guiId", guiId));

		public Task UpdatePreferencesAsync(Guid projectId, UpdateProjectPreferences request)
			=> SendAsync(HttpMethod.Put, $"v1/projects/{projectId}/preferences", request, default);

		public Task<ICollection<ProjectMetricItem>> GetMetricsAsync(Guid projectId, CancellationToken cancellationToken = default)
			=> SendAsync<ICollection<ProjectMetricItem>>(HttpMethod.Get, $"v1/projects/{projectId}/metrics", null, cancellationToken);

		/// <summary>
		/// Start and end go in round-trip ISO form, the resolution as an enum number, and each
		/// metric id as its own repeated "metrics" parameter; an empty metric list adds none.
		/// </summary>
		public Task<ICollection<ProjectMetricValueSet>> GetMetricsValuesAsync(Guid projectId, DateTime? startTimeUtc, DateTime? endTimeUtc,
			ProjectMetricTimeResolution? timeResolution, IEnumerable<Guid> metrics, CancellationToken cancellationToken = default)
			=> SendAsync<ICollection<ProjectMetricValueSet>>(HttpMethod.Get, $"v1/projects/{projectId}/metricsvalues", null, cancellationToken,
				("startTimeUtc", startTimeUtc), ("endTimeUtc", endTimeUtc), ("timeResolution", timeResolution), ("metrics", metrics));

		/// <summary>
		/// skip and take are sent as given, with no range check here, and nulls are omitted.
		/// </summary>
		public Task<GetProjectEventsResponse> GetProjectEventsAsync(Guid projectId, int? skip, int? take, DateTime? startTime, DateTime? endTime, CancellationToken cancellationToken = default)
			=> SendAsync<GetProjectEventsResponse>(HttpMethod.Get, $"v1/projects/{projectId}/events", null, cancellationToken,
				("skip", skip), ("take", take), ("startTime", startTime), ("endTime", endTime));

		public Task BuildProjectAsync(Guid projectId, bool? rebuild)
			=> SendAsync(HttpMethod.Post, $"v1/projects/{projectId}/build", null, default, ("rebuild", rebuild));

		public Task StartTrialSubscriptionAsync(Guid projectId)
			=> SendAsync(HttpMethod.Post, $"v1/projects/{projectId}/trialsubscription", null, default);

		public Task<GetSubscriptionOptionsResponse> GetSubscriptionOptionsAsync(Guid projectId)
			=> SendAsync<GetSubscriptionOptionsResponse>(HttpMethod.Get, $"v1/projects/{projectId}/subscriptionoptions", null, default);

		public Task AddSubscriptionAsync(Guid projectId, string productId)
			=> SendAsync(HttpMethod.Post, $"v1/projects/{projectId}/subscription", null, default, ("productId", productId));
	}

	/// <summary>
	/// Zone routes keyed by a Guid interpolated straight into the path.
	/// </summary>
	public class ZonesClient : UnityWebServiceClientBase
	{
		public ZonesClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		/// <summary>
		/// Uses the file path, so the caller receives the open image stream and takes over the
		/// response; no query values are given, so the URL has no '?'.
		/// </summary>
		public Task<FileResponse> GetZoneImageAsync(Guid zoneId, CancellationToken cancellationToken = default)
			=> GetFileAsync($"v1/zones/{zoneId}/image", cancellationToken);

		/// <summary>
		/// A JSON string literal is expected, and its unquoted content is what the task returns.
		/// </summary>
		public Task<string> GetZoneDisplayInformationAsync(Guid zoneId, CancellationToken cancellationToken = default)
			=> SendAsync<string>(HttpMethod.Get, $"v1/zones/{zoneId}/displayinformation", null, cancellationToken);

		public Task<ICollection<GetZoneResidentItem>> GetResidentsAsync(Guid zoneId, CancellationToken cancellationToken = default)
			=> SendAsync<ICollection<GetZoneResidentItem>>(HttpMethod.Get, $"v1/zones/{zoneId}/residents", null, cancellationToken);

		public Task<ICollection<CallOption>> GetCallOptionsAsync(Guid zoneId, bool? includeAll, CancellationToken cancellationToken = default)
			=> SendAsync<ICollection<CallOption>>(HttpMethod.Get, $"v1/zones/{zoneId}/calloptions", null, cancellationToken, ("includeAll", includeAll));

		public Task<GetZoneDetailsResponse> GetZoneDetailsAsync(Guid zoneId, string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetZoneDetailsResponse>(HttpMethod.Get, $"v1/zones/{zoneId}", null, cancellationToken, ("include", include));

		public Task DeleteResidentAsync(Guid zoneId, Guid userId)
			=> SendAsync(HttpMethod.Delete, $"v1/zones/{zoneId}/resident", null, default, ("userId", userId));

		public Task CreateUserInvitationAsync(Guid zoneId, CreateResidenceInvitationRequest request)
			=> SendAsync(HttpMethod.Post, $"v1/zones/{zoneId}/userinvitation", request, default);

		public Task<ICollection<GetResidenceInvitationItem>> GetUserInvitationsAsync(Guid zoneId)
			=> SendAsync<ICollection<GetResidenceInvitationItem>>(HttpMethod.Get, $"v1/zones/{zoneId}/userinvitations", null, default);

		public Task DeleteUserInvitationAsync(Guid zoneId, long invitationId)
			=> SendAsync(HttpMethod.Delete, $"v1/zones/{zoneId}/userinvitation", null, default, ("invitationId", invitationId));

		public Task<ICollection<ZoneResidentEventNotificationItem>> GetResidentsEventNotificationsAsync(Guid zoneId)
			=> SendAsync<ICollection<ZoneResidentEventNotificationItem>>(HttpMethod.Get, $"v1/zones/{zoneId}/residentseventnotifications", null, default);

		/// <summary>
		/// role, an enum, is sent as its number in the query alongside the JSON body.
		/// </summary>
		public Task UpdateResidentsEventNotificationAsync(Guid zoneId, UserResidenceRole role, UpdateZoneResidentEventNotificationRequest request)
			=> SendAsync(HttpMethod.Put, $"v1/zones/{zoneId}/residentseventnotification", request, default, ("role", role));
	}

	/// <summary>
	/// Device routes; the device identifier and any file name are each escaped as one segment, so a
	/// '/' inside a file name stays within that segment.
	/// </summary>
	public class DevicesClient : UnityWebServiceClientBase
	{
		public DevicesClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task AddDeviceToUserAsync(string deviceIdentifier, string userId, bool? allowReassign, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Post, $"v1/devices/{Segment(deviceIdentifier)}/user", null, cancellationToken, ("userId", userId), ("allowReassign", allowReassign));

		public Task RemoveDeviceFromUserAsync(string deviceIdentifier, string userId, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Delete, $"v1/devices/{Segment(deviceIdentifier)}/user", null, cancellationToken, ("userId", userId));

		public Task<GetDeviceDetailsResponse> GetDeviceDetailsAsync(string deviceIdentifier, string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetDeviceDetailsResponse>(HttpMethod.Get, $"v1/devices/{Segment(deviceIdentifier)}", null, cancellationToken, ("include", include));

		public Task<FileResponse> GetPicturesAsync(string deviceIdentifier)
			=> GetFileAsync($"v1/devices/{Segment(deviceIdentifier)}/pictures", default);

		/// <summary>
		/// The route of the hand-written "pictures/last" download (Camera.cs).
		/// </summary>
		public Task<FileResponse> GetPictureAsync(string deviceIdentifier, string fileName)
			=> GetFileAsync($"v1/devices/{Segment(deviceIdentifier)}/pictures/{Segment(fileName)}", default);

		public Task<FileResponse> GetPictureThumbnailAsync(string deviceIdentifier, string fileName)
			=> GetFileAsync($"v1/devices/{Segment(deviceIdentifier)}/pictures/{Segment(fileName)}/thumbnail", default);

		/// <summary>
		/// The bounds use the round-trip pattern, so each value's Kind decides whether a "Z", an
		/// offset or neither is sent.
		/// </summary>
		public Task<GetFileListResponse> GetPictureListAsync(string deviceIdentifier, DateTime? fromUtc, DateTime? toUtc)
			=> SendAsync<GetFileListResponse>(HttpMethod.Get, $"v1/devices/{Segment(deviceIdentifier)}/picturelist", null, default, ("fromUtc", fromUtc), ("toUtc", toUtc));
	}

	/// <summary>
	/// Controller routes; firmware reads and updates share one path, told apart by verb, with
	/// component and version carried in the query.
	/// </summary>
	public class ControllersClient : UnityWebServiceClientBase
	{
		public ControllersClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<GetControllerDetailsResponse> GetControllerDetailsAsync(string controllerIdentifier)
			=> SendAsync<GetControllerDetailsResponse>(HttpMethod.Get, $"v1/controllers/{Segment(controllerIdentifier)}", null, default);

		public Task<GetControllerFirmwareResponse> GetFirmwareAsync(string controllerIdentifier, string component, string include)
			=> SendAsync<GetControllerFirmwareResponse>(HttpMethod.Get, $"v1/controllers/{Segment(controllerIdentifier)}/firmware", null, default, ("component", component), ("include", include));

		public Task UpdateFirmwareAsync(string controllerIdentifier, string component, string version)
			=> SendAsync(HttpMethod.Put, $"v1/controllers/{Segment(controllerIdentifier)}/firmware", null, default, ("component", component), ("version", version));
	}

	/// <summary>
	/// Returns the documentation text parsed from a JSON string; both parameters are optional and
	/// omitted when null.
	/// </summary>
	public class ServerClient : UnityWebServiceClientBase
	{
		public ServerClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<string> DocumentationAsync(string what, string language)
			=> SendAsync<string>(HttpMethod.Get, "v1/server/documentation", null, default, ("what", what), ("language", language));
	}

	/// <summary>
	/// Call routes; creation needs a 200 with a JSON body, while deletion accepts any 2xx.
	/// </summary>
	public class CallsClient : UnityWebServiceClientBase
	{
		public CallsClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<CreateCallResponse> CreateCallAsync(CreateCallRequest request, CancellationToken cancellationToken = default)
			=> SendAsync<CreateCallResponse>(HttpMethod.Post, "v1/calls", request, cancellationToken);

		public Task DeleteCallAsync(Guid callId, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Delete, $"v1/calls/{callId}", null, cancellationToken);
	}

	/// <summary>
	/// The 200 body is deserialized into the same type that was posted.
	/// </summary>
	public class SipCallsClient : UnityWebServiceClientBase
	{
		public SipCallsClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<CreateSipSessionRequest> CreateSipSessionAsync(CreateSipSessionRequest request, CancellationToken cancellationToken = default)
			=> SendAsync<CreateSipSessionRequest>(HttpMethod.Post, "v1/sipcalls/sipsession", request, cancellationToken);
	}

	/// <summary>
	/// Site routes keyed by an escaped site identifier.
	/// </summary>
	public class SitesClient : UnityWebServiceClientBase
	{
		public SitesClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<GetSiteDetailsResponse> GetDetailsAsync(string siteId, CancellationToken cancellationToken = default)
			=> SendAsync<GetSiteDetailsResponse>(HttpMethod.Get, $"v1/sites/{Segment(siteId)}", null, cancellationToken);

		public Task<GetDevicesResponse> GetDevicesAsync(string siteId, string equipmentFilter, bool? filterIsEquipped, string include, int? pageNumber, int? pageSize,
			string searchTerm, CancellationToken cancellationToken = default)
			=> SendAsync<GetDevicesResponse>(HttpMethod.Get, $"v1/sites/{Segment(siteId)}/devices", null, cancellationToken, ("equipmentFilter", equipmentFilter),
				("filterIsEquipped", filterIsEquipped), ("include", include), ("pageNumber", pageNumber), ("pageSize", pageSize), ("searchTerm", searchTerm));

		/// <summary>
		/// Each zone type becomes its own repeated "zoneTypes" parameter holding the enum's number.
		/// </summary>
		public Task<GetSiteZonesResponse> GetZonesAsync(string siteId, string zoneFilter, IEnumerable<ZoneType> zoneTypes, string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetSiteZonesResponse>(HttpMethod.Get, $"v1/sites/{Segment(siteId)}/zones", null, cancellationToken,
				("zoneFilter", zoneFilter), ("zoneTypes", zoneTypes), ("include", include));
	}

	/// <summary>
	/// Event routes: under v1/events/ a string site identifier and a Guid event id share the first
	/// segment and are followed by different sub-paths, while "active" is a fixed word in that
	/// position.
	/// </summary>
	public class EventsClient : UnityWebServiceClientBase
	{
		public EventsClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<ICollection<JournalSiteConfigEntry>> GetSiteJournalConfigAsync(string siteId, CancellationToken cancellationToken = default)
			=> SendAsync<ICollection<JournalSiteConfigEntry>>(HttpMethod.Get, $"v1/events/{Segment(siteId)}/sitejournalconfig", null, cancellationToken);

		public Task CreateJournalEntryAsync(Guid eventId, CreateEventJournalEntryRequest request, CancellationToken cancellationToken = default)
			=> SendAsync(HttpMethod.Post, $"v1/events/{eventId}/journalentry", request, cancellationToken);

		/// <summary>
		/// Categories repeat as one numeric parameter each; the remaining filters are omitted when
		/// null.
		/// </summary>
		public Task<GetEventHistoryResponse> GetSiteHistoricEventsAsync(string siteId, IEnumerable<EventCategory> categories, int? pageNumber, int? pageSize,
			string performedByUserIdentifier, string zoneIdentifier, string searchTerm, CancellationToken cancellationToken = default)
			=> SendAsync<GetEventHistoryResponse>(HttpMethod.Get, $"v1/events/{Segment(siteId)}/sitehistoricevents", null, cancellationToken, ("categories", categories),
				("pageNumber", pageNumber), ("pageSize", pageSize), ("performedByUserIdentifier", performedByUserIdentifier), ("zoneIdentifier", zoneIdentifier), ("searchTerm", searchTerm));

		public Task<GetActiveAlarmsResponse> GetActiveEventsAsync(string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetActiveAlarmsResponse>(HttpMethod.Get, "v1/events/active", null, cancellationToken, ("include", include));

		public Task<GetEventDetailsResponse> GetEventDetailsAsync(Guid eventId, string include, CancellationToken cancellationToken = default)
			=> SendAsync<GetEventDetailsResponse>(HttpMethod.Get, $"v1/events/{eventId}", null, cancellationToken, ("include", include));

		public Task<GetEventRulesDescriptionResponse> GetEventRulesDescriptionAsync(Guid eventId, CancellationToken cancellationToken = default)
			=> SendAsync<GetEventRulesDescriptionResponse>(HttpMethod.Get, $"v1/events/{eventId}/rulesdescription", null, cancellationToken);

		public Task<GetSiteEventConfigResponse> GetSiteEventConfigAsync(string siteId, CancellationToken cancellationToken = default)
			=> SendAsync<GetSiteEventConfigResponse>(HttpMethod.Get, $"v1/events/{Segment(siteId)}/siteeventconfig", null, cancellationToken);
	}

	/// <summary>
	/// When allTenants is null the query is left out entirely.
	/// </summary>
	public class TrafficServersClient : UnityWebServiceClientBase
	{
		public TrafficServersClient(string baseUrl, IVeltelioHttpClient httpClient) : base(baseUrl, httpClient) { }

		public Task<GetTrafficServerListResponse> GetTrafficServerListAsync(bool? allTenants, CancellationToken cancellationToken = default)
			=> SendAsync<GetTrafficServerListResponse>(HttpMethod.Get, "v1/trafficservers", null, cancellationToken, ("allTenants", allTenants));
	}
}
