using System;

namespace Veltelio.Util.OperationContext
{
    /// <summary>
    /// Using-able object to set operation context, that resets when it is disposed (via a using - statement)
    /// </summary>
    /// <example>
    /// public async Task MyOperation(Guid requestId)
    /// {
    ///   using (new DisposableOperationId(requestId.ToString()))
    ///   {
    ///     await MyInternalOperation();
    ///   }
    /// }
    /// </example>
    public class DisposableOperationId : IDisposable
    {
        private readonly string _resetOperationId;
        private readonly Guid? _resetAuthUserId;
        private readonly string _resetTokenId;

        /// <summary>
        /// Captures the previous values and then replaces them. A blank operationId gets a fresh
        /// Guid, while tokenId and authUserId are overwritten even when null.
        /// </summary>
        public DisposableOperationId(string operationId = null, Guid? authUserId = null, string tokenId = null)
        {
            _resetTokenId = OperationContext.TokenId;
            OperationContext.TokenId = tokenId;

            _resetOperationId = OperationContext.OperationId;
            OperationContext.OperationId = string.IsNullOrWhiteSpace(operationId) ? Guid.NewGuid().ToString() : operationId;

            _resetAuthUserId = OperationContext.AuthenticatedUserId;
            OperationContext.AuthenticatedUserId = authUserId;
        }

        public void Dispose()
        {
            // Restores the captured values. This only works when disposal happens in the same
            // async flow that constructed the object; nested scopes must be disposed in reverse
            // order.
            OperationContext.OperationId = _resetOperationId;
            OperationContext.AuthenticatedUserId = _resetAuthUserId;
            OperationContext.TokenId = _resetTokenId;
        }
    }
}
