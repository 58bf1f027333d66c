/*
 * Construction saves the current operation context token, operation id and user id and sets new
 * ones; Dispose puts the saved values back, so a using block scopes them.
 */
using System;

namespace Veltelio.Util.OperationContext
{
    public class DisposableOperationId : IDisposable
    {
        private readonly string _resetOperationId;
        private readonly Guid? _resetAuthUserId;
        private readonly string _resetTokenId;

        public DisposableOperationId(string operationId = null, Guid? authUserId = null, string tokenId = null)
        {
            _resetTokenId = OperationContext.TokenId;
            OperationContext.TokenId = tokenId;

            _resetOperationId = OperationContext.OperationId;
            // A blank or null id gets a fresh GUID; token and user id are taken as given, null
            // included.
            OperationContext.OperationId = string.IsNullOrWhiteSpace(operationId) ? Guid.NewGuid().ToString() : operationId;

            _resetAuthUserId = OperationContext.AuthenticatedUserId;
            OperationContext.AuthenticatedUserId = authUserId;
        }

        public void Dispose()
        {
            OperationContext.OperationId = _resetOperationId;
            OperationContext.AuthenticatedUserId = _resetAuthUserId;
            OperationContext.TokenId = _resetTokenId;
        }
    }
}
