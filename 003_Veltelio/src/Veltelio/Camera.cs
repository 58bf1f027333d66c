/*
 * Represents one camera device in a zone and fetches its latest picture over HTTPS, either through
 * the authenticated devices API or through the first public image stream. Snapshots go through
 * MakeTimeStampAction, whose presence decides whether snapshots and timestamps are available at
 * all. Both download methods either use the caller's HttpClient or create and dispose their own,
 * and both turn a non-success status into HttpResponseException.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio
{
    public class Camera
    {
		public Camera(System.Guid id, string name, Zone zone, Token token)
		{
			Id = id;
			Name = name;
			Zone = zone;
			// The token is used only to build this URL and is not kept; a null token throws here.
			LatestImageUrl =
				string.Format("https://{0}/api/v1/devices/{1}/pictures/last", token.Hostname, Id.ToString());
		}

		public System.Guid Id { get; set; }
		public string Name { get; set; }
		public Zone Zone { get; set; }
		public string LatestImageUrl { get; set; }
		public string[] VideoStreams { get; set; }
		public string[] ImageStreams { get; set; }

		public ControllerObjectAction MakeTimeStampAction { get; set; }

		public bool IsSnapShotAvailable
		{
			get
			{
				if (MakeTimeStampAction?.Action != null)
				{
					return true;
				}
				return false;
			}
		}

		public string Timestamp
		{
			get
			{
				if (IsSnapShotAvailable)
				{
					// Exactly two values are joined with a space, so {"a", "b"} gives "a b"; any
					// other count gives an empty string.
					if (MakeTimeStampAction.Values?.Length == 2)
					{
						return MakeTimeStampAction.Values[0] + " " + MakeTimeStampAction.Values[1];
					}
				}
				return string.Empty;
			}
		}

        /// <summary>Gets the latest image asynchronous.</summary>
        /// <param name="token">The token.</param>
        /// <returns>System.Threading.Tasks.Task&lt;System.Net.Http.HttpResponseMessage&gt;.</returns>
        /// <exception cref="HttpResponseException"></exception>
        public async Task<HttpResponseMessage> GetLatestImageAsync(Token token, 
													CancellationToken cancellationToken,
                                                    HttpClient httpClient = null)
		{
			var disposeHttpClient = false;
			
			if (httpClient == null)
			{
                httpClient = new HttpClient();
				disposeHttpClient = true;
			}

			try
			{
				// On a caller-supplied client this replaces its default Authorization header,
				// which affects that client's later requests too.
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token",
	Convert.ToBase64String(Encoding.UTF8.GetBytes(token.Id.ToString() + ":" + token.Secret)));
				string uri = $"https://{token.Hostname}/api/v1/devices/{Id}/pictures/last";


				// GetAsync with the default completion option buffers the whole body before
				// returning, so the response stays readable after an owned client is disposed in
				// finally.
				var response =
				await httpClient.GetAsync(uri).ConfigureAwait(false);

				if (response.IsSuccessStatusCode == false)
				{
					throw new HttpResponseException(response);
				}

				return response;
			}
			finally
			{
				if (disposeHttpClient)
				{
					// Errors from cancelling or disposing are swallowed so they cannot replace the
					// returned response or an exception already propagating.
					try
					{
						httpClient?.CancelPendingRequests();
						httpClient?.Dispose();
						httpClient = null;
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>Gets the latest image asynchronous.</summary>
		/// <param name="httpClient">The HTTP client.</param>
		/// <returns>System.Threading.Tasks.Task&lt;System.Net.Http.HttpResponseMessage&gt;.</returns>
		/// <exception cref="HttpResponseException"></exception>
		public async Task<HttpResponseMessage> GetLatestPublicImageAsync(
			CancellationToken cancellationToken,
			HttpClient httpClient = null)
		{
			var disposeHttpClient = false;

			if (httpClient == null)
			{
                httpClient = new HttpClient();
                disposeHttpClient = true;
			}

			try
			{
				// The first non-blank entry of ImageStreams is fetched with no Authorization
				// header added.
				string uri = ImageStreams?.FirstOrDefault(s=>string.IsNullOrWhiteSpace(s) == false);


				var response =
				await httpClient.GetAsync(uri).ConfigureAwait(false);

				if (response.IsSuccessStatusCode == false)
				{
					throw new HttpResponseException(response);
				}

				return response;
			}
			finally
			{
				if (disposeHttpClient)
				{
					try
					{
						httpClient?.CancelPendingRequests();
						httpClient?.Dispose();
						httpClient = null;
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>Gets the metadata.</summary>
		/// <returns>CameraMetadata.</returns>
		public CameraMetadata GetMetadata()
		{
			return new CameraMetadata()
			{
				Id = Id,
				Name = Name,
				LatestImageUrl = LatestImageUrl
			};
		}


		public async Task MakeSnapShot()
		{
			// Returns quietly instead of throwing when no snapshot action is set up.
			if (IsSnapShotAvailable == false)
				return;

			try
			{
				await MakeTimeStampAction.InvokeAsync().ConfigureAwait(false);
			}
			catch
			{
				throw;
			}
		}
    }
}
