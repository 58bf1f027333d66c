using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace Veltelio
{
    /// <summary>Gui class</summary>
    public class Gui
	{
		/// <summary>
		/// When the type argument is null, Type keeps its default until it is set.
		/// </summary>
		public Gui(Guid id, GuiType? type, string name, Project project, int? version, DateTime? uploadTimeLocal, int groupId, int? width, int? height)
		{
			Id = id;
			Type = type.GetValueOrDefault();
			Name = name;
			Project = project;
			Version = version;
			UploadTimeLocal = uploadTimeLocal;
			GroupId = groupId;
			Width = width;
			Height = height;
		}
		
		/// <summary>Gets or sets the id.</summary>
		/// <value>The id.</value>
		public Guid Id { get; set; }

		/// <summary>Gets or sets the name.</summary>
		/// <value>The name.</value>
		public string Name { get; set; }
		public Project Project { get; set; }

		/// <summary>Gets or sets the version.</summary>
		/// <value>The version.</value>
		public int? Version { get; set; }

		/// <summary>Gets or sets the upload time local.</summary>
		/// <value>The upload time local.</value>
		public DateTime? UploadTimeLocal { get; set; }

		/// <summary>Gets or sets the group identifier.</summary>
		/// <value>The group identifier.</value>
		public int GroupId { get; set; }

		/// <summary>Gets or sets the width.</summary>
		/// <value>The width.</value>
		public int? Width { get; set; }

		/// <summary>Gets or sets the height.</summary>
		/// <value>The height.</value>
		public int? Height { get; set; }


		/// <summary>Gets or sets the type.</summary>
		/// <value>The type.</value>
		public GuiType Type { get; set; }
		
		
		/// <summary>
		/// Returns the gui.zip content for this GUI's project. The response is read headers-first,
		/// so the body is streamed and the caller must consume it.
		/// </summary>
		public async Task<HttpContent> Download(Token token)
		{
			HttpResponseMessage response;
			// Download the assets...
			var credentialBytes = Encoding.UTF8.GetBytes(token.Id.ToString() + ":" + token.Secret);
			var httpClient = new HttpClient()
			{
				DefaultRequestHeaders =
				{
					Authorization = new AuthenticationHeaderValue("Token",
					Convert.ToBase64String(credentialBytes))
				}
			};
			response = await httpClient.GetAsync("https://" + token.Hostname + "/api/v1/projects/" + Project.Id.ToString() + "/files/gui.zip?guiId=" + Id.ToString(),
				HttpCompletionOption.ResponseHeadersRead);
			if (!response.IsSuccessStatusCode)
			{
				// A non-success status is raised as an exception, so callers only ever receive
				// content from a successful response.
				throw new HttpResponseException(response);
			}

			return response.Content;
		}
	}
}
