/*
 * Obtains and deletes API tokens through the generated TokensClient. Each method first puts an
 * Authorization header on the shared HTTP client, then calls CreateIfNeeded so the TokensClient
 * matches the current base URL, then makes the call; failures propagate to the caller. GetToken
 * signs in with user credentials and describes the device, GetDeviceModuleToken signs in a device
 * by its MAC address, and DeleteTokenAsync uses the token's own credentials.
 */
using Veltelio.UnityWebService.Client;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Veltelio
{
	public class AppTokensClient : AppBaseClient
	{
		private TokensClient _client;

		private IWebClientCallback _webClient;

		public AppTokensClient(IVeltelioHttpClient httpClient, string apiBaseUrl, IWebClientCallback webClient) : base(httpClient, apiBaseUrl)
		{
			_webClient = webClient;
		}

		public async Task<Token> GetToken(string hostname, string username, string password, string site, string appVersion,
			string impersonatedUsername = null, string forcedDeviceId = null, string forcedVersionString = null, 
			string forcedDeviceType = null, string forcedClientType = null, string forcedDeviceModel = null,
			string forcedOsVersion = null)
		{
            // This is null when no callback was given, and AddOperationId then removes any
            // X-OperationId header instead of setting one.
            string oid = _webClient?.NewOperationId();
			// The credential string is [site/][impersonated|]username:password. For example, site
			// s1, impersonating i, user u and password p give "s1/i|u:p", while a blank site drops
			// the prefix to "i|u:p".
			var credentialBytes = Encoding.UTF8.GetBytes((string.IsNullOrWhiteSpace(site) ? string.Empty : site + "/") +
				((impersonatedUsername != null) ? (impersonatedUsername + "|") : string.Empty) +
				username + ":" + password);
			string credentials = Convert.ToBase64String(credentialBytes);

			// Only the hostname is stored here; the base URL stays the one given to the
			// constructor or set by an earlier AddAuthInfo.
			_hostname = hostname;
			_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
			AddOperationId(oid);
			CreateIfNeeded();
			var tokenRequest = new CreateTokenRequest();
			tokenRequest.DeviceId = forcedDeviceId ?? DeviceInfo.Id;
			tokenRequest.DeviceName = Environment.MachineName;
			tokenRequest.DeviceModel = forcedDeviceModel;
			tokenRequest.DeviceOsVersion = forcedOsVersion ?? Environment.OSVersion.Version.ToString();
			string dt = Environment.OSVersion.Platform.ToString();
			tokenRequest.DeviceType = dt;
			tokenRequest.ClientType = forcedClientType ?? "Veltelio";
			tokenRequest.ClientVersion = appVersion;
			// These assignments replace the defaults set above only when the forced values are
			// passed; otherwise DeviceType, DeviceOsVersion and DeviceId keep those defaults.
			tokenRequest.DeviceType = forcedDeviceType ?? tokenRequest.DeviceType;
			// Because this runs after the forcedOsVersion assignment, forcedVersionString wins
			// when both are given.
			tokenRequest.DeviceOsVersion = forcedVersionString ?? tokenRequest.DeviceOsVersion;
			tokenRequest.DeviceId = forcedDeviceId ?? tokenRequest.DeviceId;
			// Overrides the MachineName set above: the COMPUTERNAME variable is preferred, then
			// HOSTNAME, then MachineName.
			tokenRequest.DeviceName = Environment.GetEnvironmentVariable("COMPUTERNAME") ?? Environment.GetEnvironmentVariable("HOSTNAME") ?? Environment.MachineName;
			try
			{
				var response = await _client.CreateTokenAsync(tokenRequest);
                // The token's type is taken from the request's ClientType, so it defaults to
                // "Veltelio" when no client type is forced.
                Token token = new Token(hostname: _hostname,
						username: username,
						id: response.TokenId,
						secret: response.TokenSecret,
						site: site,
						veltelioType: tokenRequest.ClientType);
				// Reached only after the token was created, so a failed request skips the
				// completion callback.
				_webClient?.CompletionHandling(oid, "GetToken");
				return token;
			}
			catch (Exception)
			{
				throw;
			}
		}


		public async Task<Token> GetDeviceModuleToken(string hostname, string macAddress, string 
		appVersion, string deviceId, string deviceOsVersionString , string deviceType, string clientType, string deviceName)
		{
			_hostname = hostname;
			// The MAC address alone, Base64-encoded under the clientdevice scheme, authenticates
			// this request.
			_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("clientdevice", Convert.ToBase64String(Encoding.UTF8.GetBytes(macAddress)));
			CreateIfNeeded();
			var createTokenRequest = new CreateTokenRequest { ClientVersion = appVersion, DeviceId = deviceId, 
				DeviceType = deviceType,
				ClientType = clientType, DeviceName = deviceName,
				DeviceOsVersion = deviceOsVersionString};
			try
			{
				var response = await _client.CreateDeviceModuleTokenAsync(createTokenRequest).ConfigureAwait(false);
				return new Token(hostname: _hostname,
						username: string.Empty,
						id: response.TokenId,
						secret: response.TokenSecret,
						site: string.Empty,
				veltelioType: createTokenRequest.ClientType);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task DeleteTokenAsync(Token token)
		{
			AddAuthInfo(token);
			// AddAuthInfo has just pointed _apiBaseUrl at the token's host, so this rebuilds the
			// TokensClient if it was created for another URL.
			CreateIfNeeded();
			try
			{
				await _client.DeleteTokenAsync(token.Id.ToString());
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void CreateIfNeeded()
		{
			if (_client == null || _client.BaseUrl != _apiBaseUrl)
			{
				_client = new TokensClient(_apiBaseUrl, _httpClient);
			}
		}
	}
}
