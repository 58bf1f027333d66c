using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio.UnityWebService.Client
{
	/// <summary>
	/// The HTTP transport shared by the generated clients and their App*Client wrappers. Headers
	/// set on DefaultRequestHeaders go with every later request.
	/// </summary>
	public interface IVeltelioHttpClient : IDisposable
	{
		HttpRequestHeaders DefaultRequestHeaders { get; }

		Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken);
	}

	public class VeltelioHttpClient : IVeltelioHttpClient
	{
		private readonly HttpClient _httpClient;

		public VeltelioHttpClient(bool isCheckSslCert) : this(isCheckSslCert, null, null, null, null)
		{
		}

		/// <summary>
		/// Server certificates always get the platform's default validation: isCheckSslCert, the
		/// certificate authorities and the trust-failure callback belong to
		/// ServicePointConfiguration.SetUp, which WebClient calls itself, and are not used here. A
		/// null authentication leaves the Authorization header to the caller.
		/// </summary>
		public VeltelioHttpClient(bool isCheckSslCert, TokenAuthentication authentication, X509Certificate2[] certificateAuthorities,
			HttpClient httpClient, TrustFailureCallbackDelegate trustFailureCallback)
		{
			_httpClient = httpClient ?? new HttpClient();
			if (authentication != null)
			{
				_httpClient.DefaultRequestHeaders.Authorization = authentication.Header;
			}
		}

		public HttpRequestHeaders DefaultRequestHeaders => _httpClient.DefaultRequestHeaders;

		public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken)
		{
			return _httpClient.SendAsync(request, completionOption, cancellationToken);
		}

		public void Dispose()
		{
			_httpClient.Dispose();
		}
	}

	/// <summary>
	/// "Token" authentication: the Base64 of the UTF-8 text "id:secret".
	/// </summary>
	public class TokenAuthentication
	{
		public TokenAuthentication(Guid id, string secret)
		{
			Header = new AuthenticationHeaderValue("Token", Convert.ToBase64String(Encoding.UTF8.GetBytes(id + ":" + secret)));
		}

		internal AuthenticationHeaderValue Header { get; }
	}

	public interface IWebClientCallback
	{
		string NewOperationId(string operationId = null);

		void CompletionHandling(string operationId, string eventName, Dictionary<string, string> properties = null);
	}

	public class ApiException : Exception
	{
		public int StatusCode { get; private set; }

		public string Response { get; private set; }

		public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; private set; }

		public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
			: base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + ((response == null) ? "(null)" : response.Substring(0, response.Length >= 512 ? 512 : response.Length)), innerException)
		{
			StatusCode = statusCode;
			Response = response;
			Headers = headers;
		}
	}

	/// <summary>
	/// A file body still being read from the connection; disposing it closes the response.
	/// </summary>
	public class FileResponse : IDisposable
	{
		private readonly IDisposable _response;

		public FileResponse(int statusCode, Stream stream, IDisposable response)
		{
			StatusCode = statusCode;
			Stream = stream;
			_response = response;
		}

		public int StatusCode { get; private set; }

		public Stream Stream { get; private set; }

		public void Dispose()
		{
			Stream.Dispose();
			_response?.Dispose();
		}
	}
}
