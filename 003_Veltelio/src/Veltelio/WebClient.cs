/*
 * Wraps a REST API covering users, projects, zones, devices, controllers and client registrations.
 * Most instance methods follow one path: AddAuthInfo sets the shared _httpClient's Authorization
 * and X-OperationId headers and the base URL from a token, ClientFactory supplies the area client,
 * the call is awaited, UpdateLoggerNoErrors logs success, and ExceptionCheck handles failures
 * before they are rethrown. ExceptionCheck raises InvalidToken on 401 and NoAccess on 403, and
 * sends telemetry when given an operation id. Project methods copy response data into a Project
 * and keep the responses' JSON in the form GetProjectDetailsJson reads back offline.
 * Radio-directory, door-open and support-ticket calls use their own HttpClient instead of the
 * shared one.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Veltelio.UnityWebService;
using Veltelio.UnityWebService.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Veltelio
{
    /// <summary>
    /// One instance holds per-session state shared by every call: the header set of _httpClient,
    /// the current host and base URL, OperationId and the cancellation source. A call therefore
    /// overwrites headers that an earlier call set.
    /// </summary>
    public class WebClient : IDisposable, IWebClientCallback
    {
        /// <summary>
        /// Signature for InvalidToken subscribers, which take no arguments.
        /// </summary>
        public delegate void InvalidTokenHandler();

        /// <summary>
        /// Raised from ExceptionCheck whenever an ApiException carries status 401, before the
        /// exception is rethrown to the caller.
        /// </summary>
        public event InvalidTokenHandler InvalidToken;

        /// <summary>
        /// The null-conditional Invoke makes a 401 with no subscribers a no-op.
        /// </summary>
        private void OnInvalidToken()
        {
            InvalidToken?.Invoke();
        }

        /// <summary>
        /// Signature for NoAccess subscribers, which take no arguments.
        /// </summary>
        public delegate void NoAccessHandler();

        /// <summary>
        /// Raised from ExceptionCheck whenever an ApiException carries status 403, before the
        /// exception is rethrown to the caller.
        /// </summary>
        public event NoAccessHandler NoAccess;

        /// <summary>
        /// The null-conditional Invoke makes a 403 with no subscribers a no-op.
        /// </summary>
        private void OnNoAccess()
        {
            NoAccess?.Invoke();
        }

        /// <summary>
        /// Area clients start null. Each method replaces its area client with the result of
        /// ClientFactory.Create, passing in the current value and the base URL.
        /// </summary>
        private UsersClient _usersClient;

        private ProjectsClient _projectsClient;

        private ZonesClient _zonesClient;

        private DevicesClient _devicesClient;

        private ClientsClient _clientsClient;

        private ControllersClient _controllersClient;

        private ServerClient _serverClient;

        /// <summary>
        /// Receives debug lines from UpdateLoggerNoErrors and ExceptionCheck. It may be null, and
        /// then nothing is logged.
        /// </summary>
        private IConnectionStateRepository _logger;

        /// <summary>
        /// The single HTTP client shared by the area clients and the App* clients. Header changes
        /// made by AddAuthInfo, AddOperationId and AddVerificationCodeInfo apply to every request
        /// sent through it.
        /// </summary>
        private IVeltelioHttpClient _httpClient;

        /// <summary>
        /// Its token is passed only by GetMetricsAsync, GetMetricsValuesAsync and GetChannelsAsync,
        /// so CancelRequests affects only those calls.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Set in the constructor and rewritten from token.Hostname on each AddAuthInfo.
        /// IsHostChanged compares against it.
        /// </summary>
        private String _hostname;

        private String _apiBaseUrl;

        /// <summary>
        /// Sent as the X-OperationId header and used to tag telemetry. AddAuthInfo and
        /// AddApplicationAuthInfo replace it with a fresh GUID on every call.
        /// </summary>
        public String OperationId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Base64-encoded into the "application" Authorization header by AddApplicationAuthInfo,
        /// which DocumentationAsync uses instead of a user token.
        /// </summary>
        private static string _applicationKey = "YOUR_APPLICATION_KEY";

        /// <summary>
        /// Where GetChannelsAsync reads the radio directory's station lists; a run can point it at
        /// another server.
        /// </summary>
        public static string RadioDirectoryUrl { get; set; } = "http://opml.radiotime.com/";

        /// <summary>
        /// The support-ticket API the Freshdesk calls go to; a run can point it at another server.
        /// </summary>
        public static string FreshdeskApiUrl { get; set; } = "https://veltelio.freshdesk.com/api/v2/";

        /// <summary>
        /// Each App* client is built once in the constructor with the shared HTTP client, the base
        /// URL of that moment and this instance as its callback. Later AddAuthInfo calls change
        /// _apiBaseUrl but not the string these clients were given.
        /// </summary>
        public AppTokensClient AppTokensClient;

        public AppTrafficServersClient AppTrafficServersClient;

        public AppClientsClient AppClientsClient;

        public AppZonesClient AppZonesClient;

        public AppProjectsClient AppProjectsClient;
        
        public AppUsersClient AppUsersClient;

        public AppEventsClient AppEventsClient;
        
        public AppSitesClient AppSitesClient;
        
        public AppSipCallsClient AppSipCallsClient;
        
        public AppCallsClient AppCallsClient;

        public AppDevicesClient AppDevicesClient;

        /// <summary>
        /// When no HTTP client is injected, one is created here. Certificate-authority setup for
        /// the host runs only when isCheckSslCert is true, and it runs before the client is
        /// constructed.
        /// </summary>
        public WebClient(string hostname, IVeltelioHttpClient httpClient = null, bool isCheckSslCert = false, List<X509Certificate2> VeltelioCertificateAuthorities = null, IConnectionStateRepository logger = null)
        {
            _httpClient = httpClient;
            _hostname = hostname;
            // Derived the same way as in AddAuthInfo, so the constructor's host and a token's host
            // give matching URL shapes.
            _apiBaseUrl = "https://" + _hostname + "/api";
            _logger = logger;
            if (_httpClient == null)
            {
                if (isCheckSslCert)
                {
                    // The ?. makes a null authority list reach SetUp as a null array rather than
                    // throwing.
                    ServicePointConfiguration.SetUp(_hostname, VeltelioCertificateAuthorities?.ToArray(), null);
                }
                _httpClient = new VeltelioHttpClient(isCheckSslCert);
            }
            // All eleven App* clients receive this instance as IWebClientCallback, so they can
            // call back into CompletionHandling and CompletionErrorHandling.
            AppTokensClient = new AppTokensClient(_httpClient, _apiBaseUrl, this);
            AppTrafficServersClient = new AppTrafficServersClient(_httpClient, _apiBaseUrl, this);
            AppClientsClient = new AppClientsClient(_httpClient, _apiBaseUrl, this);
            AppZonesClient = new AppZonesClient(_httpClient, _apiBaseUrl, this);
            AppProjectsClient = new AppProjectsClient(_httpClient, _apiBaseUrl, this);
            AppUsersClient = new AppUsersClient(_httpClient, _apiBaseUrl, this);
            AppEventsClient = new AppEventsClient(_httpClient, _apiBaseUrl, this);
            AppSitesClient = new AppSitesClient(_httpClient, _apiBaseUrl, this);
            AppSipCallsClient = new AppSipCallsClient(_httpClient, _apiBaseUrl, this);
            AppCallsClient = new AppCallsClient(_httpClient, _apiBaseUrl, this);
            AppDevicesClient = new AppDevicesClient(_httpClient, _apiBaseUrl, this);
        }

        /// <summary>
        /// Returns true when no hostname is stored yet. Otherwise it compares the stored host with
        /// the argument ignoring case, so hosts differing only in letter case count as unchanged.
        /// </summary>
        public bool IsHostChanged(string host)
        {
            if (String.IsNullOrEmpty(_hostname))
                return true;

            return !_hostname.Equals(host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null or empty argument yields a new GUID string. Any other value is adopted as is.
        /// Either way it becomes the current OperationId and is returned.
        /// </summary>
        public string NewOperationId(string operationId = null)
        {
            OperationId = (String.IsNullOrEmpty(operationId)) ? Guid.NewGuid().ToString() : operationId;
            return OperationId;
        }

        /// <summary>
        /// Telemetry is skipped silently when AITelemetry.Instance returns null, so callers need no
        /// null check.
        /// </summary>
        public void CompletionHandling(string operationId, string eventName, Dictionary<string, string> properties = null)
        {
            var telemetry = AITelemetry.Instance();
            if (telemetry != null)
            {
                telemetry.TrackEvent(eventName, properties, null, operationId);
            }
        }

        /// <summary>
        /// Reports the exception under the given operation id. It does nothing when no telemetry
        /// instance exists.
        /// </summary>
        public void CompletionErrorHandling(string operationId, Exception exception, Dictionary<string, string> properties = null)
        {
            var telemetry = AITelemetry.Instance();
            if (telemetry != null)
            {
                telemetry.TrackException(exception, properties, null, operationId);
            }
        }

        /// <summary>
        /// Cancels every in-flight request that took _cts.Token, then installs a fresh source so
        /// calls started afterwards are not born cancelled.
        /// </summary>
        public void CancelRequests()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Disposes and nulls the shared client. Any exception is written to the console instead of
        /// propagating. Methods that set headers need _httpClient, so they cannot be used after
        /// this.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_httpClient != null)
                {
                    _httpClient.Dispose();
                    _httpClient = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Nulls the first six App* client fields and all seven lazily created area clients. The
        /// area clients are then passed to ClientFactory.Create as null on their next use.
        /// </summary>
        public void Clear()
        {
            AppTokensClient = null;
            AppTrafficServersClient = null;
            AppClientsClient = null;
            AppZonesClient = null;
            AppProjectsClient = null;
            AppUsersClient = null;

            _usersClient = null;
            _projectsClient = null;
            _zonesClient = null;
            _devicesClient = null;
            _clientsClient = null;
            _controllersClient = null;

            _serverClient = null;
        }

        /// <summary>
        /// Sends an authenticated PUT to a device's open-door endpoint on the given SIP server. It
        /// uses a separate HttpClient with Basic credentials, not the shared client or a token. The
        /// status code is returned as is, so non-success responses do not throw here.
        /// </summary>
        public async Task<HttpStatusCode> OpenDoorAsync(string sipServer, string sipUser, string sipPassword)
        {
            var httpClient = new HttpClient();
            try
            {
                using (var request_ = new HttpRequestMessage())
                {
                    // Basic credentials are base64(user:password) in UTF-8. The header is set on
                    // this private client only, so it never touches the shared client's headers.
                    AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sipUser + ":" + sipPassword)));                        
                    httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
                    request_.Method = new HttpMethod("PUT");
                    // The SIP user name is inserted into the path as given, so both the server and
                    // the user end up in the URL.
                    request_.RequestUri = new Uri("https://" + sipServer + "/api/v1/devices/" + sipUser + "/opendoor", UriKind.RelativeOrAbsolute);
                    // ResponseHeadersRead returns once headers arrive. The body is read explicitly
                    // below before the response is disposed.
                    var response_ = await httpClient.SendAsync(request_, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    try
                    {
                        var responseStr = $"{(int)response_.StatusCode}";
                        var responseData = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // Logs the numeric status and raw body as a serialized anonymous object.
                        // For a 204 with an empty body this shows responseStr "204" and an empty
                        // responseData.
                        UpdateLoggerNoErrors("", true, new { responseStr, responseData });
                        return response_.StatusCode;
                    }
                    finally
                    {
                        if (response_ != null)
                            response_.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // NewOperationId() makes a fresh id just for this failure's telemetry, tagged with
                // the SIP user. The exception is then rethrown unchanged.
                ExceptionCheck(ex, NewOperationId(), new Dictionary<string, string> { { "SipUserId", sipUser } });
                throw;
            }
        }

        /// <summary>
        /// Fetches the current user ("self") with the "address" include and flattens it into a
        /// dictionary of fixed string keys. A null response yields an empty dictionary. Missing
        /// fields become null values, not missing keys.
        /// </summary>
        public async Task<Dictionary<string, string>> GetUserDetailsAsync(Token token)
        {
            // AddAuthInfo must run before ClientFactory.Create, because it refreshes _apiBaseUrl
            // from the token's host that the factory receives.
            AddAuthInfo(token);
            _usersClient = ClientFactory.Create(_usersClient, _apiBaseUrl, _httpClient);
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                var response = await _usersClient.GetUserDetailsAsync("self", "address", CancellationToken.None);
                if (response != null)
                {
                    dict.Add("UserIdKey", response.UserId.ToString());
                    dict.Add("NameKey", response.Name?.ToString());
                    dict.Add("UserNameKey", response.Username?.ToString());
                    dict.Add("EmailAddressKey", response.EmailAddress?.ToString());
                    dict.Add("LanguageCodeKey", response.LanguageCode?.ToString());
                    dict.Add("PhoneNumberKey", response.PhoneNumber?.ToString());
                    // Each billing address part goes through ?., so a user without a billing
                    // address still gets all five address keys, with null values.
                    dict.Add("AddressLine1Key", response.BillingAddress?.AddressLine1?.ToString());
                    dict.Add("AddressLine2Key", response.BillingAddress?.AddressLine2?.ToString());
                    dict.Add("PostalCodeKey", response.BillingAddress?.PostalCode?.ToString());
                    dict.Add("PostalAreaKey", response.BillingAddress?.PostalArea?.ToString());
                    dict.Add("CountryKey", response.BillingAddress?.Country?.ToString());
                }
                UpdateLoggerNoErrors("", true, new { dict });
                return dict;
            }
            catch (Exception e)
            {
                // No operation id is passed, so this path sends no telemetry. It only raises the
                // 401 and 403 events and logs API errors.
                ExceptionCheck(e);
                throw;
            }
        }
        
        /// <summary>
        /// Gets user details with residencies.
        /// Key: ZoneId
        /// Value: Item1-SiteId, Item2-Name
        /// Site        = Location
        /// Residence   = Floor   (First Floor)
        /// Zone        = Plot    (Family House)
        /// </summary>
        public async Task<Dictionary<Guid, Tuple<Guid, string>>> GetResidenciesAsync(Token token)
        {
            // Same auth and client sequence as GetUserDetailsAsync, but with the "residences"
            // include.
            AddAuthInfo(token);
            _usersClient = ClientFactory.Create(_usersClient, _apiBaseUrl, _httpClient);
            Dictionary<Guid, Tuple<Guid, string>> dict = new Dictionary<Guid, Tuple<Guid, string>>();
            try
            {
                var response = await _usersClient.GetUserDetailsAsync("self", "residences", CancellationToken.None);
                if (response != null)
                {
                    // Keys by ZoneId. Two residences with the same ZoneId make Dictionary.Add
                    // throw ArgumentException, which goes through ExceptionCheck and is rethrown.
                    // A null Residences list throws NullReferenceException the same way.
                    response.Residences.ForEach(r => dict.Add(r.ZoneId, new Tuple<Guid, string>(r.SiteId, r.Name)));
                }
                UpdateLoggerNoErrors("", true, new { dict });
                return dict;
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// Lists the current user's projects with the "controllers" include, filtered by
        /// installerProjectsOnly and siteId, and converts them through Project.MakeOldProjects.
        /// </summary>
        public async Task<IEnumerable<Project>> GetProjectsAsync(Token token, string siteId, bool installerProjectsOnly = false, bool ownedProjectsOnly = false)
        {
            AddAuthInfo(token);
            _usersClient = ClientFactory.Create(_usersClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _usersClient.GetUserProjectsAsync("self", "controllers", installerProjectsOnly, siteId);
                UpdateLoggerNoErrors("", true, response);

                return Project.MakeOldProjects(response.Projects);
            }
            catch (Exception e)
            {
                // Telemetry is tagged with the token's id. The current OperationId is the one
                // AddAuthInfo generated at the start of this call.
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Returns the users and roles of one project. A 404 from the API counts as "no entries"
        /// and yields an empty collection instead of an exception.
        /// </summary>
        public async Task<ObservableCollection<ProjectUserAccessItem>> GetUsersProjectRolesAsync(Token token, Guid projectId)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _projectsClient.GetUsersProjectRolesAsync(projectId);
                UpdateLoggerNoErrors("", true, response);
                return new ObservableCollection<ProjectUserAccessItem>(response);
            }
            catch (ApiException ex)
            {
                // ExceptionCheck runs before the 404 test, so even the 404 that ends in an empty
                // collection produces telemetry and a debug log line.
                ExceptionCheck(ex, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                if (ex.StatusCode == 404)
                    return new ObservableCollection<ProjectUserAccessItem>();
                throw;
            }
            catch (Exception)
            {
                // Exceptions other than ApiException pass through without ExceptionCheck, so they
                // produce no telemetry and raise no events.
                throw;
            }
        }

        /// <summary>
        /// Lists a zone's residents. As with project roles, a 404 yields an empty collection and
        /// other API errors propagate after ExceptionCheck.
        /// </summary>
        public async Task<ObservableCollection<GetZoneResidentItem>> GetUsersZoneRolesAsync(Token token, Guid zoneId)
        {
            AddAuthInfo(token);
            _zonesClient = ClientFactory.Create(_zonesClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _zonesClient.GetResidentsAsync(zoneId);
                UpdateLoggerNoErrors("", true, response);
                return new ObservableCollection<GetZoneResidentItem>(response);
            }
            catch (ApiException ex)
            {
                ExceptionCheck(ex, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                if (ex.StatusCode == 404)
                    return new ObservableCollection<GetZoneResidentItem>();
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the request as given. The log line only marks success and contains no body.
        /// </summary>
        public async Task UpdateUserProjectRolesAsync(Token token, Guid projectId, Guid userId, UpdateUserProjectRolesRequest request)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _projectsClient.UpdateUserProjectRolesAsync(projectId, userId, request);
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Removes one resident from a zone. Failures are reported with the token id and rethrown.
        /// </summary>
        public async Task DeleteResidentUserAsync(Token token, Guid zoneId, Guid userId)
        {
            AddAuthInfo(token);
            _zonesClient = ClientFactory.Create(_zonesClient, _apiBaseUrl, _httpClient);
            try
            {
                await _zonesClient.DeleteResidentAsync(zoneId, userId);
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// The logged payload is the invitation request itself, serialized through
        /// UpdateLoggerNoErrors.
        /// </summary>
        public async Task CreateUserInvitationAsync(Token token, Guid projectId, CreateProjectInvitationRequest request)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _projectsClient.CreateUserInvitationAsync(projectId, request);
                UpdateLoggerNoErrors("", true, request);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Reads the project's id from the Project object, so project must not be null. A 404
        /// yields an empty collection.
        /// </summary>
        public async Task<ObservableCollection<GetProjectInvitationItem>> GetUserInvitationsAsync(Token token, Project project)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _projectsClient.GetUserInvitationsAsync(project.Id);
                UpdateLoggerNoErrors("", false);
                return new ObservableCollection<GetProjectInvitationItem>(response);
            }
            catch (ApiException ex)
            {
                ExceptionCheck(ex, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                if (ex.StatusCode == 404)
                    return new ObservableCollection<GetProjectInvitationItem>();
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task DeleteUserInvitationAsync(Token token, Guid projectId, long invitationId)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _projectsClient.DeleteUserInvitationAsync(projectId, invitationId);
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Zone counterpart of CreateUserInvitationAsync. It uses the zones client and a residence
        /// invitation request.
        /// </summary>
        public async Task CreateUserInvitationZonesAsync(Token token, Guid zoneId, CreateResidenceInvitationRequest request) 
        {
            AddAuthInfo(token);
            _zonesClient = ClientFactory.Create(_zonesClient, _apiBaseUrl, _httpClient);
            try
            {
                await _zonesClient.CreateUserInvitationAsync(zoneId, request);
                UpdateLoggerNoErrors("", true, request);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// A 404 yields an empty collection. Other API errors are rethrown after ExceptionCheck.
        /// </summary>
        public async Task<ObservableCollection<GetResidenceInvitationItem>> GetUserInvitationsZonesAsync(Token token, Guid zoneId)
        {
            AddAuthInfo(token);
            _zonesClient = ClientFactory.Create(_zonesClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _zonesClient.GetUserInvitationsAsync(zoneId);
                UpdateLoggerNoErrors("", true, response);
                return new ObservableCollection<GetResidenceInvitationItem>(response);
            }
            catch (ApiException ex)
            {
                ExceptionCheck(ex, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                if (ex.StatusCode == 404)
                    return new ObservableCollection<GetResidenceInvitationItem>();
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Zone counterpart of DeleteUserInvitationAsync. The invitation is addressed by zone id
        /// and numeric invitation id.
        /// </summary>
        public async Task DeleteUserInvitationZonesAsync(Token token, Guid zoneId, long invitationId)
        {
            AddAuthInfo(token);
            _zonesClient = ClientFactory.Create(_zonesClient, _apiBaseUrl, _httpClient);
            try
            {
                await _zonesClient.DeleteUserInvitationAsync(zoneId, invitationId);
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Returns per-resident event notification settings for a zone. A 404 is treated as none.
        /// </summary>
        public async Task<ObservableCollection<ZoneResidentEventNotificationItem>> GetResidentsEventNotificationsAsync(Token token, Guid zoneId)
        {
            AddAuthInfo(token);
            _zonesClient = ClientFactory.Create(_zonesClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _zonesClient.GetResidentsEventNotificationsAsync(zoneId);
                UpdateLoggerNoErrors("", true, response);
                return new ObservableCollection<ZoneResidentEventNotificationItem>(response);
            }
            catch (ApiException ex)
            {
                ExceptionCheck(ex, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                if (ex.StatusCode == 404)
                    return new ObservableCollection<ZoneResidentEventNotificationItem>();
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Always sends UserResidenceRole.Owner as the role argument, whatever role the caller
        /// holds.
        /// </summary>
        public async Task UpdateResidentsEventNotificationAsync(Token token, Guid zoneId, UpdateZoneResidentEventNotificationRequest request) { 
            AddAuthInfo(token);
            _zonesClient = ClientFactory.Create(_zonesClient, _apiBaseUrl, _httpClient); 
            try
            {
                await _zonesClient.UpdateResidentsEventNotificationAsync(zoneId, UserResidenceRole.Owner, request);
                UpdateLoggerNoErrors("", true, request);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Reads project details with the "controllers" include. It looks only at the first
        /// controller, and only when its id matches the project's own controller does it copy the
        /// license expiry time into the project.
        /// </summary>
        public async Task<GetProjectDetailsResponse> GetProjectLicenseExpireTimeAsync(Token token, Project project)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _projectsClient.GetProjectDetailsAsync(project.Id, "controllers");
                // With an empty controller list nothing is copied, but the response is still
                // returned.
                if (response.Controllers.Count > 0)
                {
                    var validController = response.Controllers.First();
                    if (project.Controller.Id == validController.ControllerId)
                    {
                        project.Controller.LicenseExpireTimeLocal = validController.LicenseExpireTimeLocal;
                        // The shared global project's controller is updated as well, but only when
                        // that chain exists. Otherwise only the passed project changes.
                        if (ProjectData.Global?.Project?.Controller != null)
                        {
                            ProjectData.Global.Project.Controller.LicenseExpireTimeLocal = validController.LicenseExpireTimeLocal;
                        }                        
                    }
                }
                UpdateLoggerNoErrors("", true, response);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// The picture methods all log the device identifier instead of the file response. None of
        /// them passes an operation id, so failures send no telemetry.
        /// </summary>
        public async Task<FileResponse> GetPicturesAsync(Token token, string deviceIdentifier)
        {
            AddAuthInfo(token);
            _devicesClient = ClientFactory.Create(_devicesClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _devicesClient.GetPicturesAsync(deviceIdentifier);
                UpdateLoggerNoErrors("", true, deviceIdentifier);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        public async Task<FileResponse> GetPictureAsync(Token token, string deviceIdentifier, string fileName)
        {
            AddAuthInfo(token);
            _devicesClient = ClientFactory.Create(_devicesClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _devicesClient.GetPictureAsync(deviceIdentifier, fileName);
                UpdateLoggerNoErrors("", true, deviceIdentifier);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        public async Task<FileResponse> GetPictureThumbnailAsync(Token token, string deviceIdentifier, string fileName)
        {
            AddAuthInfo(token);
            _devicesClient = ClientFactory.Create(_devicesClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _devicesClient.GetPictureThumbnailAsync(deviceIdentifier, fileName);
                UpdateLoggerNoErrors("", true, deviceIdentifier);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// fromUtc and toUtc are passed through unchanged as the list's time window.
        /// </summary>
        public async Task<GetFileListResponse> GetPictureListAsync(Token token, string deviceIdentifier, DateTime fromUtc, DateTime toUtc)
        {
            AddAuthInfo(token);
            _devicesClient = ClientFactory.Create(_devicesClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _devicesClient.GetPictureListAsync(deviceIdentifier, fromUtc, toUtc);
                UpdateLoggerNoErrors("", true, deviceIdentifier);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// Fetches devices with the "camerastreams,status" include, stores the response's JSON on
        /// the project for offline rebuilding, and records a telemetry event tagged with the
        /// project id.
        /// </summary>
        public async Task<GetDevicesResponse> GetDevicesAsync(Token token, Project project)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _projectsClient.GetDevicesAsync(project.Id, "camerastreams,status");
                // The stored JSON has the same shape GetProjectDetailsJson deserializes as
                // GetDevicesResponse.
                project.DevicesSerialization = response.ToJson();
                UpdateLoggerNoErrors("", true, response);
                CompletionHandling(OperationId, "GetDevicesAsync", new Dictionary<string, string> { { "ProjectId", project.Id.ToString() } });
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "ProjectId", project.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Loads a project fully in a fixed order: details (zones, tiles, controllers and more),
        /// then functions, then devices, then tiles. Each part is initialized on the project and
        /// its JSON stored. A missing zone or function list counts as lack of access.
        /// </summary>
        public async Task<GetProjectDetailsResponse> GetProjectDetailsAsync(Token token, Project project)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            _devicesClient = ClientFactory.Create(_devicesClient, _apiBaseUrl, _httpClient);
            try
            {
                // The include list decides which sections the response carries. Zones and
                // CustomTiles from this call feed InitializeZones and InitializeTiles below.
                var projectResponse = await _projectsClient.GetProjectDetailsAsync(project.Id, "address,zones,CustomTiles,controllers-all,preferences,position");
                if (projectResponse.Zones == null)
                {
                    // Thrown inside the try, so it passes through ExceptionCheck. As a non-API
                    // exception it only produces telemetry, and it raises neither event.
                    throw new NoAccessToProjectException("Sorry, you don't have access to control this project");
                }
                // Adds a synthetic "favorite" zone with a new GUID, parented to the project's
                // ZoneId. It goes in before InitializeZones and before ToJson, so both the
                // initialized zones and the stored JSON include it.
                var favouriteZone = WebClient.AddReservedZones("favorite", projectResponse.ZoneId);
                favouriteZone.DisplayImage = "favorite.png";
                projectResponse.Zones.Add(favouriteZone);

                project.YrWeatherUrl = projectResponse.YrWeatherUrl;
                project.ProjectControllers = projectResponse.Controllers;
                Project.InitializeZones(project, projectResponse.Zones);
                // The whole details response is stored as ZonesSerialization.
                // GetProjectDetailsJson later reads this back as its projectJson.
                project.ZonesSerialization = projectResponse.ToJson();
                project.RebuildAdvice = projectResponse.RebuildAdvice;
                project.Preferences = projectResponse.Preferences;
                project.Position = projectResponse.Position;
                project.Address = projectResponse.Address;


                // Functions are requested only after the zones succeed. A null Functions list is
                // treated as no access, like null zones.
                var functionResponse = await _projectsClient.GetProjectFunctionsAsync(project.Id);
                if (functionResponse.Functions == null)
                {
                    throw new NoAccessToProjectException("Sorry, you don't have access to control this project");
                }
                Project.InitializeFunctions(project, functionResponse.Functions);
                project.FunctionsSerialization = functionResponse.ToJson();

                var devicesResponse = await _projectsClient.GetDevicesAsync(project.Id, "camerastreams,status");
                // Devices are initialized after zones and functions, and the token is handed on to
                // InitializeDevices.
                Project.InitializeDevices(project, devicesResponse.Devices, token);
                project.DevicesSerialization = devicesResponse.ToJson();

                // Tiles come last and use CustomTiles from the first response.
                Project.InitializeTiles(project, projectResponse.CustomTiles);

                UpdateLoggerNoErrors("", true, projectResponse);
                CompletionHandling(OperationId, "GetProjectDetailsAsync", new Dictionary<string, string> { { "ProjectId", project.Id.ToString() } });
                return projectResponse;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "ProjectId", project.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Returns the project's setup model unchanged. Failures send no telemetry because no
        /// operation id is passed.
        /// </summary>
        public async Task<ProjectModelDto> GetProjectSetupAsync(Token token, Project project)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var projectResponse = await _projectsClient.GetProjectSetupAsync(project.Id);
                UpdateLoggerNoErrors("", true, projectResponse);
                return projectResponse;
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// Downloads one project file by name and GUI id. The logged payload is the serialized file
        /// response.
        /// </summary>
        public async Task<FileResponse> GetProjectFileAsync(Token token, Project project, string fileName, string guiId)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var imageResponse = await _projectsClient.GetProjectFileAsync(project.Id, fileName, guiId);
                UpdateLoggerNoErrors("", true, imageResponse);
                return imageResponse;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Only LoggingEnabled and AdaptiveHeatingEnabled are copied into the request. Other
        /// preference fields are not sent.
        /// </summary>
        public async Task UpdatePreferencesAsync(Token token, Guid projectId, ProjectPreferences preferences)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var request = new UpdateProjectPreferences
                {
                    LoggingEnabled = preferences.LoggingEnabled,
                    AdaptiveHeatingEnabled = preferences.AdaptiveHeatingEnabled
                };
                await _projectsClient.UpdatePreferencesAsync(projectId, request);
                UpdateLoggerNoErrors("", true, request);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// buildProject is forwarded as given, including null. The log shows the submitted setup
        /// model, not the result.
        /// </summary>
        public async Task<UpdateProjectResultDto> UpdateProjectSetupAsync(Token token, Guid projectId, ProjectModelDto project, bool? buildProject)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _projectsClient.UpdateProjectSetupAsync(projectId, project, buildProject);
                UpdateLoggerNoErrors("", true, project);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Convenience overload with no cancellation.
        /// </summary>
        public Task<GetProjectDetailsResponse> UpdateProjectDetailsAsync(Token token, Project project)
        {
            return UpdateProjectDetailsAsync(token, project, CancellationToken.None);
        }

        /// <summary>
        /// Requests details with an empty include list and copies only RebuildAdvice into the
        /// project. This is a lighter refresh than GetProjectDetailsAsync.
        /// </summary>
        public async Task<GetProjectDetailsResponse> UpdateProjectDetailsAsync(Token token, Project project, CancellationToken cancellationToken)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            _devicesClient = ClientFactory.Create(_devicesClient, _apiBaseUrl, _httpClient);
            try
            {
                var projectResponse = await _projectsClient.GetProjectDetailsAsync(project.Id, "", cancellationToken);
                project.RebuildAdvice = projectResponse.RebuildAdvice;
                UpdateLoggerNoErrors("", true, projectResponse);
                return projectResponse;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }
        

        /// <summary>
        /// Returns list of available metrics.
        /// There is no filtering available...
        /// </summary>
        /// <param name="token"></param>
        /// <param name="project"></param>
        /// <returns>List of metrics.</returns>
        public async Task<ObservableCollection<ProjectMetricItem>> GetMetricsAsync(Token token, Project project)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                // Uses the shared cancellation source, so CancelRequests aborts this call.
                var metrics = await _projectsClient.GetMetricsAsync(project.Id, _cts.Token);
                UpdateLoggerNoErrors("", true, metrics);
                return new ObservableCollection<ProjectMetricItem>(metrics);
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// Bundles the optional time window, resolution and metric id list for
        /// GetMetricsValuesAsync. Null members are forwarded as null.
        /// </summary>
        public class GetMetricsValuesRequest
        {
            public DateTime? StartTimeUtc { get; set; }
            public DateTime? EndTimeUtc { get; set; }
            public ProjectMetricTimeResolution? TimeResolution { get; set; }
            public List<Guid> Metrics { get; set; }
        }

        public async Task<ObservableCollection<ProjectMetricValueSet>> GetMetricsValuesAsync(Token token,
            Project project, GetMetricsValuesRequest request)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                // Also cancellable through CancelRequests via _cts.Token.
                var response = await _projectsClient.GetMetricsValuesAsync(project.Id, request.StartTimeUtc,
                    request.EndTimeUtc, request.TimeResolution, request.Metrics, _cts.Token);
                // Request and response are logged together as one anonymous object.
                UpdateLoggerNoErrors("", true, new {request, response});
                return new ObservableCollection<ProjectMetricValueSet>(response);
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds a project offline from three stored JSON strings: details, functions and
        /// devices. The steps run in the same order as GetProjectDetailsAsync. Returns false when
        /// the details belong to another project or when any step throws. Assignments made before a
        /// failure stay on the project.
        /// </summary>
        public static bool GetProjectDetailsJson(Project project, Token token, string projectJson, string funcsJson, string devicesJson)
        {
            try
            {
                GetProjectDetailsResponse projectResponse = JsonConvert.DeserializeObject<GetProjectDetailsResponse>(projectJson);   
                // The ids are compared as strings. On a mismatch nothing has been assigned yet, so
                // the project is left untouched.
                if (project.Id.ToString() != projectResponse.ProjectId.ToString())
                    return false;

                project.YrWeatherUrl = projectResponse.YrWeatherUrl;
                project.ProjectControllers = projectResponse.Controllers;
                Project.InitializeZones(project, projectResponse.Zones);
                // The input JSON string is stored as given. It is not re-serialized from the
                // parsed object.
                project.ZonesSerialization = projectJson;
                project.RebuildAdvice = projectResponse.RebuildAdvice;
                project.Preferences = projectResponse.Preferences;
                project.Position = projectResponse.Position;
                project.Address = projectResponse.Address;

                GetProjectFunctionsResponse functionsResponse = JsonConvert.DeserializeObject<GetProjectFunctionsResponse>(funcsJson);
                Project.InitializeFunctions(project, functionsResponse.Functions);
                project.FunctionsSerialization = funcsJson;

                GetDevicesResponse devicesResponse = JsonConvert.DeserializeObject<GetDevicesResponse>(devicesJson);
                Project.InitializeDevices(project, devicesResponse.Devices, token);
                project.DevicesSerialization = devicesJson;
                    
                Project.InitializeTiles(project, projectResponse.CustomTiles);
            }
            catch (Exception)
            {
                // Malformed JSON, a null section or an initializer failure all end here as false.
                // Nothing is logged.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets project event log
        /// </summary>
        /// <param name="token"></param>
        /// <param name="project"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>List of project events. Timestamped in "Server Time" (which is Europe/Oslo)</returns>
        public async Task<List<Event>> GetProjectEventsAsync(Token token, Project project, CancellationToken cancellationToken)
        {
            // Reads up to 100 events from the last seven days, with no end time. Each UTC
            // timestamp is converted to the Europe/Oslo zone.
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);   
            var cachedEvents = new List<Event>();
            try
            {
                // skip is 1 and take is 100. Only that one page is requested.
                var skip = 1;
                var take = 100;
                var startTime = DateTime.UtcNow.AddDays(-7);
                DateTime? endTime = null;

                var serializedEvents = await _projectsClient.GetProjectEventsAsync(project.Id, skip, take, startTime, endTime, cancellationToken);
                // This lookup sits outside the inner try. If the zone id is not found on the
                // system, the exception reaches the outer catch and is rethrown.
                var serverTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Europe/Oslo");

                foreach (var sEvent in serializedEvents.Events)
                {
                    Event cachedEvent = new Event();
                    cachedEvent.Subject = sEvent.Subject;
                    cachedEvent.Text = sEvent.Text;
                    try
                    {
                        // ConvertTimeFromUtc throws when the value's Kind is Local. In that case
                        // the fallback below uses the device's local time instead.
                        cachedEvent.Timestamp = TimeZoneInfo.ConvertTimeFromUtc(sEvent.TimestampUtc, serverTimeZoneInfo);
                    }
                    catch (Exception)
                    {
                        // Could not convert timestamp from utc
                        cachedEvent.Timestamp = sEvent.TimestampUtc.ToLocalTime();
                    }
                    // Only Subject, Text and the converted Timestamp are carried into each Event.
                    cachedEvents.Add(cachedEvent);
                }
                UpdateLoggerNoErrors("", true, serializedEvents);
                return cachedEvents;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Fetches controller details by identifier string and returns the response unchanged.
        /// </summary>
        public async Task<GetControllerDetailsResponse> GetControllerDetailsAsync(Token token, string controllerIdentifier)
        {
            AddAuthInfo(token);
            _controllersClient = ClientFactory.Create(_controllersClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _controllersClient.GetControllerDetailsAsync(controllerIdentifier);
                UpdateLoggerNoErrors("", true, response);
                return response;
            }
            catch (Exception e)
            {                
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// component and include default to "spux" and "updatestatus". Both are forwarded
        /// unchanged.
        /// </summary>
        public async Task<GetControllerFirmwareResponse> GetFirmwareAsync(Token token, string controllerIdentifier, string component = "spux", string include = "updatestatus")
        {
            AddAuthInfo(token);
            _controllersClient = ClientFactory.Create(_controllersClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _controllersClient.GetFirmwareAsync(controllerIdentifier, component, include);
                UpdateLoggerNoErrors("", true, response);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Asks the controller to move the given component to the given version. Success is logged
        /// without a body.
        /// </summary>
        public async Task UpdateFirmwareAsync(Token token, string controllerIdentifier, string version, string component = "spux")
        {
            AddAuthInfo(token);
            _controllersClient = ClientFactory.Create(_controllersClient, _apiBaseUrl, _httpClient);
            try
            {
                await _controllersClient.UpdateFirmwareAsync(controllerIdentifier, component, version);
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// rebuild defaults to true and is forwarded to the build call.
        /// </summary>
        public async Task BuildProjectAsync(Token token, Guid projectId, bool rebuild = true)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _projectsClient.BuildProjectAsync(projectId, rebuild);
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Starts a trial subscription for the project. The log line marks success only.
        /// </summary>
        public async Task StartTrialSubscriptionAsync(Token token, Guid projectId)
        {
            AddAuthInfo(token);
            _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _projectsClient.StartTrialSubscriptionAsync(projectId);
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Unlike most methods here, the projects client is created only when the field is null.
        /// </summary>
        public async Task<List<SubscriptionProduct>> GetSubscriptionOptionsAsync(Token token, Guid projectId)
        {
            AddAuthInfo(token);
            if (_projectsClient == null)
                _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _projectsClient.GetSubscriptionOptionsAsync(projectId);
                UpdateLoggerNoErrors("", true, response);
                // Returns only the Options list from the response.
                return response.Options;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// The product id is logged as plain text, because hasToSerialize is false.
        /// </summary>
        public async Task AddSubscriptionAsync(Token token, Guid projectId, string productId)
        {
            AddAuthInfo(token);
            if (_projectsClient == null)
                _projectsClient = ClientFactory.Create(_projectsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _projectsClient.AddSubscriptionAsync(projectId, productId);
                UpdateLoggerNoErrors(productId, false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Builds the address update from the five parts and sends it for the current user. The
        /// request object is what gets logged.
        /// </summary>
        public async Task UpdateBillingAddressAsync(string addressLine1, string addressLine2, string postalCode, string postalArea, string country, Token token)
        {
            AddAuthInfo(token);
            _usersClient = ClientFactory.Create(_usersClient, _apiBaseUrl, _httpClient);
            var updateAddress = new UpdateAddressRequest { 
                AddressLine1 = addressLine1, 
                AddressLine2 = addressLine2, 
                PostalCode = postalCode, 
                PostalArea = postalArea, 
                Country = country 
            };
            try {
                await _usersClient.UpdateAddressAsync("self", updateAddress);
                UpdateLoggerNoErrors("", true, updateAddress);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Adds an X-VerificationCode header for this call only. The finally block removes it, so
        /// the code is not sent with later requests on the shared client.
        /// </summary>
        public async Task UpdatePhoneNumberAsync(string phoneNumber, Token token, string code = null)
        {
            AddAuthInfo(token);
            AddVerificationCodeInfo(code);
            _usersClient = ClientFactory.Create(_usersClient, _apiBaseUrl, _httpClient);
            try {
                await _usersClient.UpdatePhoneNumberAsync("self", phoneNumber);
                // The phone number itself is logged as plain text.
                UpdateLoggerNoErrors(phoneNumber);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
            finally
            {
                // The ?. lets the cleanup survive a disposed client, where _httpClient is null.
                _httpClient?.DefaultRequestHeaders.Remove("X-VerificationCode");
            }
        }

        /// <summary>
        /// Sends the new display name for the current user. The name is logged as plain text.
        /// </summary>
        public async Task UpdateNameAsync(string name, Token token)
        {
            AddAuthInfo(token);
            _usersClient = ClientFactory.Create(_usersClient, _apiBaseUrl, _httpClient);
            try {
                await _usersClient.UpdateNameAsync("self", name);
                UpdateLoggerNoErrors(name);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Sends the new email for the current user. The address is logged as plain text.
        /// </summary>
        public async Task UpdateEmailAsync(string email, Token token)
        {
            AddAuthInfo(token);
            _usersClient = ClientFactory.Create(_usersClient, _apiBaseUrl, _httpClient);
            try {
                await _usersClient.UpdateEmailAsync("self", email);
                UpdateLoggerNoErrors(email);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Both passwords travel in the request body. The log line carries no payload.
        /// </summary>
        public async Task UpdatePasswordAsync(string oldPassword, string newPassword, Token token)
        {
            AddAuthInfo(token);
            _usersClient = ClientFactory.Create(_usersClient, _apiBaseUrl, _httpClient);
            var updatePassword = new UpdateUserPasswordRequest { OldPassword = oldPassword, NewPassword = newPassword };
            try
            {
                await _usersClient.UpdatePasswordAsync("self", updatePassword);
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Registers one push handle with the given channel type, which defaults to Normal, wrapped
        /// in a one-element array.
        /// </summary>
        public async Task RegisterPushNotificationAsync(string pushToken, Token token, PushChannelType channel = PushChannelType.Normal)
        {
            AddAuthInfo(token);
            _clientsClient = ClientFactory.Create(_clientsClient, _apiBaseUrl, _httpClient);
            var request = new ClientPushRegistration()
            {
                PushChannelType = channel,
                Handle = pushToken
            };
            try
            {
                await _clientsClient.RegisterPushNotificationAsync("self", new ClientPushRegistration[] { request });
                UpdateLoggerNoErrors("", true, request);
            }
            catch (Exception e)
            {
                // Failures send no telemetry because no operation id is passed.
                ExceptionCheck(e);
                throw;
            }
        }

        /// <param name="token"></param>
        /// <param name="httpClient"></param>
        /// <returns>Client Configuration Items</returns>
        public async Task<GetClientConfigurationResponse> GetClientConfigurationAsync(Token token, HttpClient httpClient = null)
        {
            AddAuthInfo(token);
            _clientsClient = ClientFactory.Create(_clientsClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _clientsClient.GetClientConfigurationAsync("self");
                UpdateLoggerNoErrors("", false);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        public async Task<GetClientSoftwareUpdateResponse> GetSoftwareUpdateAsync(Token token, HttpClient httpClient = null)
        {
            AddAuthInfo(token);
            _clientsClient = ClientFactory.Create(_clientsClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _clientsClient.GetSoftwareUpdateAsync("self");
                UpdateLoggerNoErrors("", true, response);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Registers this client for SIP and returns the device credentials. The logged copy masks
        /// the password as "****", while the returned SipDevice carries the real one. A null result
        /// is logged, counted in telemetry as "N/A" and returned as null.
        /// </summary>
        public async Task<SipDevice> RegisterForSipAsync(Token token, HttpClient httpClient = null) 
        {
            AddAuthInfo(token);
            _clientsClient = ClientFactory.Create(_clientsClient, _apiBaseUrl, _httpClient);
            RegisterClientForSipResponse result = null;
            try
            {
                result = await _clientsClient.RegisterForSipAsync("self");
                if (result != null)
                {
                    // The port is turned into a string for SipDevice, in both the logged and the
                    // returned object.
                    UpdateLoggerNoErrors("", true, new SipDevice(result.SipDeviceId, "****", result.SipServerHost, result.SipServerPort.ToString(), result.Transport));
                    CompletionHandling(OperationId, "RegisterForSipAsync", new Dictionary<string, string> { { "SipDeviceId", result.SipDeviceId.ToString() }, { "SipTransport", result.Transport.ToString() } });
                    return new SipDevice(result.SipDeviceId, result.SipDevicePassword, result.SipServerHost, result.SipServerPort.ToString(), result.Transport);
                }
                UpdateLoggerNoErrors("", false);
                CompletionHandling(OperationId, "RegisterForSipAsync", new Dictionary<string, string> { { "SipDeviceId", "N/A" } });
                return null;
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Telemetry is recorded before the log line, both only after the unregister call succeeds.
        /// </summary>
        public async Task UnregisterFromSipAsync(Token token, HttpClient httpClient = null)
        {
            AddAuthInfo(token);
            _clientsClient = ClientFactory.Create(_clientsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _clientsClient.UnregisterFromSipAsync("self");
                CompletionHandling(OperationId, "UnregisterFromSipAsync", new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                UpdateLoggerNoErrors("", false);
            }
            catch (Exception e)
            {
                ExceptionCheck(e, OperationId, new Dictionary<string, string> { { "TokenId", token.Id.ToString() } });
                throw;
            }
        }

        /// <summary>
        /// Forwards a log entry for the current client. Failures send no telemetry.
        /// </summary>
        public async Task CreateLogEntryAsync(CreateLogEntryRequest request, Token token, HttpClient httpClient = null)
        {
            AddAuthInfo(token);
            _clientsClient = ClientFactory.Create(_clientsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _clientsClient.CreateLogEntryAsync("self", request);
                UpdateLoggerNoErrors("", true, request);
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        public async Task CreateEventTelemetryAsync(CreateEventTelemetryRequest request, Token token, HttpClient httpClient = null)
        {
            AddAuthInfo(token);
            _clientsClient = ClientFactory.Create(_clientsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _clientsClient.CreateEventTelemetryAsync("self", request);
                UpdateLoggerNoErrors("", true, request);
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// Uses ReportStatusPOSTAsync and logs the submitted status request.
        /// </summary>
        public async Task ReportStatusAsync(ReportStatusRequest request, Token token, HttpClient httpClient = null)
        {
            AddAuthInfo(token);
            _clientsClient = ClientFactory.Create(_clientsClient, _apiBaseUrl, _httpClient);
            try
            {
                await _clientsClient.ReportStatusPOSTAsync("self", request);
                UpdateLoggerNoErrors("", true, request);
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// Authenticates with the application key instead of a user token. The host is not changed,
        /// so the base URL is whatever the constructor or the last token call set.
        /// </summary>
        public async Task<string> DocumentationAsync(string what, string language)
        {
            AddApplicationAuthInfo();
            _serverClient = ClientFactory.Create(_serverClient, _apiBaseUrl, _httpClient);
            try
            {
                var response = await _serverClient.DocumentationAsync(what, language);
                UpdateLoggerNoErrors("", false);
                return response;
            }
            catch (Exception e)
            {
                ExceptionCheck(e);
                throw;
            }
        }

        /// <summary>
        /// Every failure path goes through this method. Telemetry is sent only when operationId is
        /// non-empty. 401 and 403 raise their events. API errors are also logged with status and
        /// response body when logging is allowed. Non-API exceptions only get the telemetry step.
        /// </summary>
        private void ExceptionCheck(Exception e, string operationId = null, Dictionary<string, string> properties = null)
        {
            if (!String.IsNullOrEmpty(operationId))
            {
                CompletionErrorHandling(operationId, e, properties);
            }
            if (e is ApiException ex)
            {
                switch (ex.StatusCode)
                {
                    case 401:
                        {
                            OnInvalidToken();
                        }
                        break;
                    case 403:
                        {
                            OnNoAccess();
                        }
                        break;
                }
                // Do not use UpdateLogger() since it will reset debug counters!
                if ((_logger != null) && (_logger.IsLogAllowed()))
                {
                    // Frame 1 is the caller of ExceptionCheck, so the log names the failing
                    // method.
                    StackTrace st = new StackTrace();
                    string method = st?.GetFrame(1).GetMethod()?.Name;
                    // Inside an async method the frame reports MoveNext rather than the method's
                    // own name, so the declaring type's full name, which contains the method name,
                    // is logged instead.
                    if (method.Equals("MoveNext", StringComparison.OrdinalIgnoreCase))
                    {
                        method = st?.GetFrame(1).GetMethod()?.DeclaringType.FullName ?? "n/a";
                    }
                    _logger?.AddMessage(method + " -> " + ex.StatusCode + " HTTP Response: " + ex.Response, DebugOptions.Api);
                }
            }
        }

        /// <summary>
        /// Logs "&lt;caller&gt; -&gt; 200 OK " followed by either obj serialized to JSON or the
        /// plain text given. With hasToSerialize false and no text, only the prefix is logged.
        /// </summary>
        private void UpdateLoggerNoErrors(string somethingToShow = "", bool hasToSerialize = false, object obj = null)
        {
            // Do not use UpdateLogger() since it will reset debug counters!
            if ((_logger != null) && (_logger.IsLogAllowed()))
            {
                StackTrace st = new StackTrace();
                string method = st?.GetFrame(1).GetMethod()?.Name;
                if (method.Equals("MoveNext", StringComparison.OrdinalIgnoreCase))
                {
                    method = st?.GetFrame(1).GetMethod()?.DeclaringType.FullName ?? "n/a";
                }
                
                // ReferenceLoopHandling.Ignore skips self-referencing members instead of letting
                // Json.NET throw, so cyclic response graphs can still be logged.
                _logger?.AddMessage(method + " -> 200 OK " + 
                                    (hasToSerialize ? JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }) : somethingToShow)
                                   , DebugOptions.Api);
            }
        }

        /// <summary>
        /// Gives each request a new OperationId, points the host and base URL at the token's host,
        /// and sets "Token" authorization to base64 of "id:secret". It then replaces X-OperationId.
        /// Callers must call this before ClientFactory.Create, so the factory sees the new base
        /// URL.
        /// </summary>
        private String AddAuthInfo(Token token)
        {
            NewOperationId();
            _hostname = token.Hostname;
            _apiBaseUrl = "https://" + token.Hostname + "/api";
            // For a token with id G and secret S, the header is "Token " followed by the base64 of
            // the UTF-8 text "G:S".
            AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("Token", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(token.Id.ToString() + ":" + token.Secret)));
            _httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
            AddOperationId(OperationId);
            return OperationId;
        }

        private void AddVerificationCodeInfo(string code = null)
        {
            // Remove before Add, because HttpHeaders.Add appends. Without it, a second call would
            // send two verification codes.
            _httpClient.DefaultRequestHeaders.Remove("X-VerificationCode");
            _httpClient.DefaultRequestHeaders.Add("X-VerificationCode", code);
        }

        private void AddOperationId(string operationId = null)
        {
            // Same remove-then-add pattern, so exactly one X-OperationId value is ever present.
            _httpClient.DefaultRequestHeaders.Remove("X-OperationId");
            _httpClient.DefaultRequestHeaders.Add("X-OperationId", operationId);
        }

        /// <summary>
        /// Starts a new operation id like AddAuthInfo, but leaves host and base URL unchanged and
        /// uses the "application" scheme with the static key.
        /// </summary>
        private String AddApplicationAuthInfo()
        {
            NewOperationId();
            AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("application", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_applicationKey)));
            _httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
            AddOperationId(OperationId);
            return OperationId;
        }

        /// <summary>
        /// Builds a client-side zone with a fresh GUID, the given name and parent, and a fixed
        /// DisplayOrder of 32767. GetProjectDetailsAsync uses it for the favorite zone.
        /// </summary>
        public static ProjectZone AddReservedZones(string name, Guid? parentZoneId)
        {
            return new ProjectZone()
            {
                ZoneId = Guid.NewGuid(),
                Name = name,
                DisplayOrder = 32767,
                ParentZoneId = parentZoneId
            };
        }

        /// <summary>
        /// Queries the radio directory: a search when text is given, a fixed popular listing
        /// otherwise. The returned OPML is deserialized and each body outline becomes a
        /// RadioChannel.
        /// </summary>
        public async Task<List<RadioChannel>> GetChannelsAsync(string search)
        {
            string url;
            if (!String.IsNullOrEmpty(search))
            {
                // The search text is appended directly after "query=".
                url = RadioDirectoryUrl + "search.ashx?query=" + search;
            }
            else
            {
                url = RadioDirectoryUrl + "Browse.ashx?id=r100392&filter=s:popular";
            }
            var channels = new List<RadioChannel>();
            // A private HttpClient is used, so the shared client's auth headers are not sent to
            // the directory.
            using (var httpClient = new HttpClient())
            {
                // Passing _cts.Token lets CancelRequests abort the download.
                using (var response = await httpClient.GetAsync(url, _cts.Token))
                {
                    // Throws HttpRequestException on a non-success status, before any parsing.
                    response.EnsureSuccessStatusCode();
                    var serializer = new XmlSerializer(typeof(opml));
                    opml opml;
                    using (StringReader reader = new StringReader(await response.Content.ReadAsStringAsync()))
                    {
                        opml = (opml)serializer.Deserialize(reader);
                    }
                    // Produces one channel per outline, including outlines with all fields blank.
                    // Those keep the defaults for name, image and URL.
                    for (int i = 0; i < opml.body.Length; i++)
                    {
                        RadioChannel channel = new RadioChannel();
                        opmlBodyOutline item = opml.body[i];
                        // Each channel gets a fresh random Id and ChannelNo 0, so ids differ
                        // between calls for the same station.
                        channel.Id = Guid.NewGuid();
                        channel.ChannelNo = 0;
                        if (!String.IsNullOrWhiteSpace(item.text))
                        {
                            channel.FullName = item.text;
                            channel.Name = item.text;
                        }
                        if (!String.IsNullOrWhiteSpace(item.image))
                        {
                            channel.FullImageUrl = item.image;
                            channel.Image = item.image;
                        }
                        if (!String.IsNullOrWhiteSpace(item.guide_id))
                        {
                            // The outline's guide_id, not a stream address, is stored in Url.
                            channel.Url = item.guide_id;
                        }
                        channels.Add(channel);
                    }
                }
                return channels;
            }
        }

		/// <summary>
		/// Converts list of available fields to dictionary with specific values.
		/// </summary>
		/// <param name="allFields">List of Freshdesk fields parsed from JSON response.</param>
        /// <returns>Dictionary with values OR nulls if any field was not found.</returns>
		public static Dictionary<string, string> GetValuesFromFreshdeskFields(List<FreshdeskField> allFields) 
        {
            // product_id is a fixed value. group_id starts empty and is filled only when a field
            // named "group" with choices exists.
            Dictionary<string, string> ret = new Dictionary<string, string>()
            {
                {"group_id", string.Empty},
                {"product_id", "79000000095"}
            };
            
            // The name match ignores case, and the first matching field wins.
            var group = allFields.Where(f => f.Name.Equals("group", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            
            // Choices is converted to a string-to-string map. With no "group" field, innerDict is
            // null and the empty group_id stays.
            var innerDict = group?.Choices.ToObject<Dictionary<string, string>>();

            if (innerDict != null)
            {
                // Takes the value of the first choice. For choices {"A":"11","B":"22"}, group_id
                // becomes "11". An empty choices map gives a default pair whose null Value makes
                // ToString throw.
                ret["group_id"] = innerDict.FirstOrDefault().Value.ToString();
            }            

            return ret;
        }
        
        /// <summary>
        /// Creates ticket in Veltelio Freshdesk
		/// <param name="message">Ticket content.</param>
		/// <param name="subject">Ticket subject.</param>
		/// <param name="email">Ticket requestor email.</param>
		/// <param name="log">Attachment - log file.</param>
        /// <param name="dict">Requestor groups IDs.</param>
        /// <param name="customFields">Ticket custom fields with values.</param>
        public static async Task<Tuple<string, HttpStatusCode>> CreateVeltelioFreshdeskTicketWithAttachmentAndCustomFields(
			string message, string subject, string email, string[] log, Dictionary<string, string> dict, 
			Dictionary<string, string> customFields = null)
        {
            // Builds a multipart form for a new ticket. It carries an optional log attachment, the
            // group from dict, fixed priority and status, and subject, description and email when
            // non-empty. The raw response body and status are returned without throwing on
            // non-success.
            var content = new MultipartFormDataContent();

            if (log != null)
            {
                // Log lines are joined with ";\n". The text is then ASCII-encoded, so characters
                // outside ASCII become '?'.
                string logText = string.Join(";\n", log);
            
                var memoryStream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(logText));                
                
                var fileName = "Log.txt";
                // When customFields holds cf_UserId and cf_CreationTime, the file name is built
                // from cf_Username and cf_CreationTime with spaces turned into underscores. For
                // "user 1" and "t 1" it becomes "user_1_t_1.txt".
                if (customFields != null && customFields.ContainsKey("cf_UserId") && customFields.ContainsKey("cf_CreationTime"))
                {
                    fileName = customFields["cf_Username"] + "_" + customFields["cf_CreationTime"] + ".txt";
                    fileName = fileName.Replace(" ", "_");
                }
                content.Add(new StreamContent(memoryStream), "ticket[attachments][]", fileName);
            }

            // dict must contain "group_id", as GetValuesFromFreshdeskFields always supplies.
            // Otherwise the indexer throws KeyNotFoundException.
            content.Add(new StringContent(dict["group_id"]), "ticket[group_id]");
            // Priority and status are always sent as the fixed form values "1" and "2".
            content.Add(new StringContent("1"), "ticket[priority]");
            content.Add(new StringContent("2"), "ticket[status]");

            if (!string.IsNullOrEmpty(subject))
            {
                content.Add(new StringContent(subject), "ticket[subject]");
            }
            if (!string.IsNullOrEmpty(message))
            {
                content.Add(new StringContent(message), "ticket[description]");
            }
            if (!string.IsNullOrEmpty(email))
            {
                content.Add(new StringContent(email), "ticket[email]");
            }

            var httpClient = new HttpClient();
            using (var request_ = new HttpRequestMessage())
            {
                // Basic auth over "key:X". It is set on this private client, so the shared
                // client's headers are unaffected.
                AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("YOUR_FRESHDESK_API_KEY:X")));                        
                httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
                request_.Content = content;
                request_.Method = new HttpMethod("POST");
                request_.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
                // The URL is FreshdeskApiUrl plus "tickets", so changing that static property
                // redirects ticket creation.
                request_.RequestUri = new Uri(FreshdeskApiUrl + "tickets", UriKind.RelativeOrAbsolute);
                var response_ = await httpClient.SendAsync(request_, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                try
                {
                    var responseStr = $"{(int)response_.StatusCode}";
                    var responseData = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        
                    // The caller gets the body text, possibly null, together with the status code,
                    // and must check the status itself.
                    return new Tuple<string, HttpStatusCode>(responseData, response_.StatusCode);
                }
                finally
                {
                    if (response_ != null)
                        response_.Dispose();
                }
            }
        }
        

        /// <summary>
        /// Fetch ticket fields
        /// </summary>
        public static async Task<Tuple<string, HttpStatusCode>> FetchVeltelioFreshdeskTicketFields()
        {
            // GETs the ticket field definitions with the same Basic auth. It returns the raw JSON
            // and status, which callers can parse into the FreshdeskField list that
            // GetValuesFromFreshdeskFields takes.
            var httpClient = new HttpClient();
            using (var request_ = new HttpRequestMessage())
            {
                AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("YOUR_FRESHDESK_API_KEY:X")));                        
                httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
                request_.Method = new HttpMethod("GET");
                request_.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
                // The URL is FreshdeskApiUrl plus "ticket_fields".
                request_.RequestUri = new Uri(FreshdeskApiUrl + "ticket_fields", UriKind.RelativeOrAbsolute);
                var response_ = await httpClient.SendAsync(request_, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                try
                {
                    var responseStr = $"{(int)response_.StatusCode}";
                    var responseData = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        
                    // A non-success status is returned rather than thrown, like in ticket
                    // creation.
                    return new Tuple<string, HttpStatusCode>(responseData, response_.StatusCode); 
                }
                finally
                {
                    if (response_ != null)
                        response_.Dispose();
                }
            }
        }
    }
}
