/*
 * A named controller action that runs itself through the IObjects client assigned to Client,
 * passing itself along with either arguments or a state.
 */
using Newtonsoft.Json;
using Veltelio;
using System;
using System.Threading.Tasks;

namespace Veltelio
{
	public class ControllerAction
	{
		/// <summary>
		/// Json.NET builds actions through this constructor. Client is excluded from JSON, so
		/// deserialized actions have no client until one is assigned, and the Invoke methods need
		/// it set.
		/// </summary>
		[JsonConstructor]
		public ControllerAction(long id, string name, string friendlyName)
		{
			Id = id;
			Name = name;
			FriendlyName = friendlyName;
		}

		public ControllerAction(int id, string name, string friendlyName,
			IObjects client
			)
		{
			Id = id;
			Name = name;
			FriendlyName = friendlyName;
			Client = client;
		}
		public long Id { get; set; }
		public string Name { get; set; }
		public string FriendlyName { get; set; }
		public string Properties { get; set; }
		public string Image { get; set; }
		[JsonIgnore]
		public IObjects Client { get; set; }

		public async Task InvokeAsync(params object[] arguments)
		{
			await Client.InvokeAsync(this, arguments).ConfigureAwait(false);
		}

		public async Task InvokeStateAsync(int state)
		{
			await Client.InvokeStateAsync(this, state).ConfigureAwait(false);
		}

		public virtual ControllerActionMetadata GetMetadata()
		{
			return new ControllerActionMetadata()
			{
				Id = Id,
				Name = Name,
				FriendlyName = FriendlyName
			};
		}
	}
}
