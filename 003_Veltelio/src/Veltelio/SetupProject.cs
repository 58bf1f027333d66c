/*
 * Holds a downloaded project setup model and moves it to and from the web service.
 * GetProjectSetupAsync fetches the model into Setup, and SendMediaToServer uploads the current
 * Setup back. Both report an ApiException through optional callbacks instead of throwing it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    public class SetupProject
    {
        protected ProjectModelDto Setup;


		public bool IsMediaDownloaded
		{
			get
			{
				if (Setup != null)
				{
					return true;
				}
				return false;
			}
		}

        /// <summary>
        /// A null token returns without calling completion; exceptions other than ApiException
        /// propagate to the caller.
        /// </summary>
        public virtual async Task GetProjectSetupAsync(Project project, Token token, Action<Veltelio.UnityWebService.Client.ApiException> completion = null)
        {
            if(token == null)
            {
                return;
            }

            var web = ProjectData.WebClient;
            try
            {
                Setup = await web.GetProjectSetupAsync(token, project);
                completion?.Invoke(null);
            }
            catch (Veltelio.UnityWebService.Client.ApiException exception)
            {
				completion?.Invoke(exception);
            }

        }

        public async Task SendMediaToServer(Guid projectId, Token token, Action completionSuccess = null, Action<Veltelio.UnityWebService.Client.ApiException> completionFailure = null)
        {
            try {
                // Because of ConfigureAwait(false), the callbacks may run on a thread-pool thread
                // rather than in the caller's context.
                await ProjectData.WebClient.UpdateProjectSetupAsync(token, projectId, Setup, true).ConfigureAwait(false);
                completionSuccess?.Invoke();
            }
            catch (Veltelio.UnityWebService.Client.ApiException exception){
                completionFailure?.Invoke(exception);
            }
        }
    }
}
