/*
 * Holds a custom scene's controller action, its property string and an optional image file name,
 * and downloads that image from the project's files endpoint on the token's host. GetImageAsync
 * encodes the token's Id and Secret as credentials and sends them under the "Token" authorization
 * scheme. Only a successful response is returned; any other status raises HttpResponseException.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Veltelio.ControllerObjects
{
    public class CustomLightScene
    {
        public CustomLightScene(SetControllerAction customSceneAction, string properties, string image = null)
        {
            CustomSceneAction = customSceneAction;
            ImageName = image;
            Properties = properties;
        }
        public SetControllerAction CustomSceneAction { get; set; }
        public string Properties { get; set; }
        public string ImageName { get; set; }

        public async Task<HttpResponseMessage> GetImageAsync(Token token, string projectId)
        {
            var httpClient = new HttpClient();
            try
            {
                // Id and Secret are joined by a colon, UTF-8 encoded, then Base64 encoded; for
                // example, Id 5 with Secret "ab" sends the Base64 form of "5:ab".
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{token.Id.ToString()}:{token.Secret}"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", credentials);

                // ImageName is placed into the path as is, so a null name leaves the path ending
                // in "files/".
                var response = await httpClient.GetAsync($"https://{token.Hostname}/api/v1/projects/{projectId}/files/{ImageName}").ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // The failed response travels inside the exception, so callers can still read
                    // its status.
                    throw new HttpResponseException(response);
                }

                return response;
            }
            finally
            {
                httpClient.Dispose();
            }
        }
    }
}
