/*
 * Provider that stores nothing: every getter returns null and every setter discards its value, so
 * context reads through it yield null until another provider is installed.
 */
using System;

namespace Veltelio.Util.OperationContext
{
    internal sealed class NullOperationContextProvider : IOperationContextProvider
    {
        //Methods
        public string GetOperationId() { return null; }
        public void SetOperationId(string operationId) { }
        public Guid? GetAuthenticatedUserId() { return null; }
        public void SetAuthenticatedUserId(Guid? userId) { }
        public string GetComponentName() { return null; }
        public void SetComponentName(string name) { }
        public string GetApplicationVersion() { return null; }
        public void SetApplicationVersion(string version) { }
        public string GetTokenId() { return null; }
        public void SetTokenId(string tokenId) { }
        /// <summary>
        /// Tenant accessors are not part of the interface, so they are reachable only through this
        /// class type.
        /// </summary>
        public int? GetTenantId() { return null; }
        public void SetTenantId(int? tenantId) { }
    }
}
