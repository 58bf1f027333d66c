using System;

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

		public Guid Id { get; set; }
		public string Secret { get; set; }
		public string ClientType { get; set; }
	}
}
