/*
 * Wraps a generated ProjectsClient for the app, creating it lazily from the base class's URL and
 * HTTP client. GetProjectDetailsAsync makes two calls in order, project details and then project
 * functions. It copies their results onto the Project passed in, so the caller's object is updated
 * in place as well as receiving the details response.
 */
using Newtonsoft.Json;
using Veltelio.UnityWebService.Client;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Veltelio
{
    public class AppProjectsClient : AppBaseClient
    {
        private ProjectsClient _client;
        private IWebClientCallback _webClient;
        /// <summary>
        /// Built on first access and reused afterwards, so every call on this instance shares one
        /// ProjectsClient.
        /// </summary>
        private ProjectsClient Client
        {
            get
            {
                if (_client == null)
                {
                    _client = new ProjectsClient(_apiBaseUrl, _httpClient);
                }
                return _client;
            }
        }

        public AppProjectsClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
        {
            _webClient = webClient;
        }

        public async Task<GetProjectEventParametersResponse> GetProjectEventParametersAsync(System.Guid projectId, System.Guid zoneId, CancellationToken cancellationToken)
        {
            // isLocal is fixed to true for every caller; the zone id is forwarded as given.
            return await Client.GetProjectEventParametersAsync(projectId, zoneId: zoneId, isLocal: true, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task<GetProjectDetailsResponse> GetProjectDetailsAsync(Project project, System.Guid? zoneId = null)
        {
            // These awaits have no ConfigureAwait(false), unlike GetProjectEventParametersAsync,
            // so the writes to project resume on the caller's captured context.
            GetProjectDetailsResponse projectResponse = await Client.GetProjectDetailsAsync(project.Id, "controllers");
            project.YrWeatherUrl = projectResponse.YrWeatherUrl;
            project.ProjectControllers = projectResponse.Controllers;
            project.RebuildAdvice = projectResponse.RebuildAdvice;

            GetProjectFunctionsResponse projectFunctionsResponse = await Client.GetProjectFunctionsAsync(project.Id, zoneId: zoneId);
            // The details fields above are already copied onto project when this throws, so a
            // caught exception leaves the project partly updated.
            if (projectFunctionsResponse.Functions == null)
            {
                throw new NoAccessToProjectException("Sorry, you don't have access to control this project");
            }

            Project.InitializeFunctions(project, projectFunctionsResponse.Functions);
            // Stores the whole functions response as JSON, taken after InitializeFunctions has
            // consumed its Functions.
            project.FunctionsSerialization = projectFunctionsResponse.ToJson();

            return projectResponse;
        }
    }
}
