/*
 * Contract for where operation context values live: paired getters and setters for operation id,
 * authenticated user id, component name, application version and token id.
 */
using System;

namespace Veltelio.Util.OperationContext
{
    public interface IOperationContextProvider
    {
        //Context methods
        string GetOperationId();
        void SetOperationId(string operationId);
        Guid? GetAuthenticatedUserId();
        void SetAuthenticatedUserId(Guid? userId);
        string GetComponentName();
        void SetComponentName(string name);
        string GetApplicationVersion();
        void SetApplicationVersion(string version);
        string GetTokenId();
        void SetTokenId(string tokenId);
    }
}
