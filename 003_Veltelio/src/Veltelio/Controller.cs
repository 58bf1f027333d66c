/*
 * Holds a controller's identity and network details and offers two calls to an HTTPS API: reading
 * the subscription products for a controller in a project, and adding one. Both build a "Token"
 * authorization header from the base64 of "{token.Id}:{token.Secret}", address the host named by
 * token.Hostname, and throw HttpResponseException for any non-success status. When no HttpClient
 * is passed, each call creates one and disposes it in its finally block; a caller-supplied client
 * is left open and keeps the header that was set on it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Veltelio
{
    public class Controller
    {
        /// <summary>
        /// Shape of the JSON reply; only its Options list is read.
        /// </summary>
        private class ApiSubscriptions
        {
            public IEnumerable<SubscriptionProduct> Options { get; set; }
        }

        public Guid Id { get; set; }

        public string MacAddress { get; set; }

        public string SerialNumber { get; set; }

        public string TrafficServerHostAddress { get; set; }

        public string LocalIp { get; set; }

        public string PublicIp { get; set; }

        public DateTime? LicenseExpireTimeLocal { get; set; }

        /// <summary>
        /// Instance shortcut that supplies this controller's Id as the controllerId.
        /// </summary>
        public Task<IEnumerable<SubscriptionProduct>> GetSubscriptionProducts(Guid projectId, Token token, HttpClient httpClient = null) => GetSubscriptionProducts(Id, projectId, token, httpClient);

        public static async Task<IEnumerable<SubscriptionProduct>> GetSubscriptionProducts(Guid controllerId, Guid projectId, Token token, HttpClient httpClient = null)
        {
            // Records whether this call created the client, so the finally block disposes only a
            // client it owns.
            var disposeHttpClient = false;

            if (httpClient is null)
            {
                httpClient = new HttpClient();
                disposeHttpClient = true;
            }
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{token.Id.ToString()}:{token.Secret}")));

                var response = await httpClient.GetAsync($"https://{token.Hostname}/api/v1/projects/{projectId}/controllers/{controllerId}/subscriptions/products").ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(response);
                }

                var apiResult = JsonConvert.DeserializeObject<ApiSubscriptions>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

                // If the reply has no Options member, the deserialized property is null and that
                // null is returned.
                return apiResult.Options;
            }
            finally
            {
                if (disposeHttpClient)
                {
                    httpClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends a POST with no body; it either returns true or throws, because a failed status
        /// raises HttpResponseException before retValue is set.
        /// </summary>
        public static async Task<bool> AddSubscriptionProduct(Guid controllerId, Guid projectId, string prodictId, Token token, HttpClient httpClient = null)
        {
            var retValue = false;
            var disposeHttpClient = false;

            if (httpClient is null)
            {
                httpClient = new HttpClient();
                disposeHttpClient = true;
            }
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{token.Id.ToString()}:{token.Secret}")));

                var response = await httpClient.PostAsync($"https://{token.Hostname}/api/v1/projects/{projectId}/controllers/{controllerId}/subscriptions/{prodictId}", null).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(response);
                }

                // The body is read and discarded; only the status code decides the outcome.
                await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                retValue = true;
            }
            finally
            {
                if (disposeHttpClient)
                {
                    httpClient.Dispose();
                }
            }
            return retValue;
        }

    }
}
