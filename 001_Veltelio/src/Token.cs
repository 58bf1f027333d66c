using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Veltelio
{
	/// <summary>
	/// Credentials made of an id, a secret and a client type. The empty constructor is there for
	/// deserialization.
	/// </summary>
	public class Token
	{
		public Token()
		{
		}

		public Token(Guid id, string secret, string clientType)
		{
			Id = id;
			Secret = secret;
			ClientType = clientType;
		}

		public Token(string hostname, string username, Guid id, string secret, string site, string veltelioType)
			: this(id, secret, veltelioType)
		{
			Hostname = hostname;
			Username = username;
			Site = site;
		}

		/// <summary>
		/// The web service host, with a port where it has one; the API is at https://Hostname/api.
		/// </summary>
		public string Hostname { get; set; }
		public string Username { get; set; }
		public string Site { get; set; }

		public Guid Id { get; set; }
		public string Secret { get; set; }
		public string ClientType { get; set; }

		/// <summary>
		/// The projects this token may reach, without their details.
		/// </summary>
		public async Task<List<Project>> GetProjectsAsync(string siteId)
		{
			using (var webClient = new WebClient(Hostname, logger: ProjectData.Logger))
			{
				return (await webClient.GetProjectsAsync(this, siteId)).ToList();
			}
		}
	}
}
