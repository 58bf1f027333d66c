/*
 * A shared base for the app's web-service wrappers. It holds the HTTP client and the API base URL,
 * and writes authentication and operation-id headers onto that client's default headers, so those
 * headers go with every later request through it.
 */
using Veltelio.UnityWebService.Client;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Veltelio
{
	public class AppBaseClient
	{
		public const string Self = "self";

		protected IVeltelioHttpClient _httpClient;
		protected string _hostname;
		protected string _apiBaseUrl;

		public AppBaseClient(IVeltelioHttpClient httpClient, string apiBaseUrl)
		{
			_apiBaseUrl = apiBaseUrl;
			_httpClient = httpClient;
		}

		public string BaseUrl { get; set; }

		protected void AddAuthInfo(Token token)
		{
			_hostname = token.Hostname;
			_apiBaseUrl = "https://" + token.Hostname + "/api";

			AuthenticationHeaderValue auth = new AuthenticationHeaderValue("Token",
				Convert.ToBase64String(Encoding.UTF8.GetBytes(token.Id.ToString() + ":" + token.Secret)));

			_httpClient.DefaultRequestHeaders.Authorization = auth;
		}

		protected void AddOperationId(string operationId = null)
		{
			_httpClient.DefaultRequestHeaders.Remove("X-OperationId");
			if (!string.IsNullOrEmpty(operationId))
			{
				_httpClient.DefaultRequestHeaders.Add("X-OperationId", operationId);
			}
		}
	}
}
