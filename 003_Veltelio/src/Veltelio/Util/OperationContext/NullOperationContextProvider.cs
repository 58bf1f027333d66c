using System;

namespace Veltelio.Util.OperationContext
{
	/// <summary>
	/// Null Implementation of IOperationContextProvider. Does Nothing.
	/// Use when you want to globally disable operation context implementation (like during testing).
	/// </summary>
	sealed class NullOperationContextProvider : IOperationContextProvider
	{
		/// <summary>
		/// Every getter returns null and every setter drops its value, so a read never reflects an
		/// earlier write.
		/// </summary>
		public string GetOperationId()
		{
			return null;
		}

		public void SetOperationId(string operationId)
		{
		}

		public Guid? GetAuthenticatedUserId()
		{
			return null;
		}

		public void SetAuthenticatedUserId(Guid? userId)
		{
		}

		public string GetComponentName()
		{
			return null;
		}

		public void SetComponentName(string name)
		{
		}

		public string GetApplicationVersion()
		{
			return null;
		}

		public void SetApplicationVersion(string version)
		{
		}

		public string GetTokenId()
		{
			return null;
		}

		public void SetTokenId(string tokenId)
		{
		}

		/// <summary>
		/// Tenant id is null here as well; OperationContext exposes no tenant property, so only
		/// direct provider callers see it.
		/// </summary>
		public int? GetTenantId()
		{
			return null;
		}

		public void SetTenantId(int? tenantId)
		{
		}
	}
}
