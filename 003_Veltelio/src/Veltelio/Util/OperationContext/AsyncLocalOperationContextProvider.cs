/*
 * Keeps the current operation id, authenticated user, component name, application version and
 * token id in static AsyncLocal slots. Values flow to the async work started after a Set, and are
 * never seen by unrelated flows. Component name and version fall back to this instance's defaults
 * when unset.
 */
using System;
using System.Reflection;
using System.Threading;

namespace Veltelio.Util.OperationContext
{
    public class AsyncLocalOperationContextProvider : IOperationContextProvider
    {
        private readonly string _defaultApplicationVersion;
        private readonly string _defaultComponentName;

        public AsyncLocalOperationContextProvider(string componentName)
        {
            // The default version is the version of the assembly containing this class, not of the
            // calling application.
            _defaultApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            _defaultComponentName = componentName;
        }

        /// <summary>
        /// Static slots are shared by all provider instances. Values set in an awaited child method
        /// do not flow back to its caller.
        /// </summary>
        private static readonly AsyncLocal<string> OperationId = new AsyncLocal<string>();
        public string GetOperationId()
        {
            return OperationId.Value;
        }

        public void SetOperationId(string operationId)
        {
            OperationId.Value = operationId;
        }

        private static readonly AsyncLocal<Guid?> AuthenticatedUser = new AsyncLocal<Guid?>();
        public Guid? GetAuthenticatedUserId()
        {
            return AuthenticatedUser.Value;
        }

        public void SetAuthenticatedUserId(Guid? userId)
        {
            AuthenticatedUser.Value = userId;
        }

        private static readonly AsyncLocal<string> ComponentName = new AsyncLocal<string>();
        public string GetComponentName()
        {
            // Falls back to the name given to the constructor when nothing has been set in the
            // current flow.
            return ComponentName.Value ?? _defaultComponentName;
        }

        public void SetComponentName(string name)
        {
            ComponentName.Value = name;
        }

        private static readonly AsyncLocal<string> AppVersion = new AsyncLocal<string>();
        public string GetApplicationVersion()
        {
            return AppVersion.Value ?? _defaultApplicationVersion;
        }

        public void SetApplicationVersion(string version)
        {
            AppVersion.Value = version;
        }

        private static readonly AsyncLocal<string> TokenId = new AsyncLocal<string>();

        public string GetTokenId()
        {
            return TokenId.Value;
        }

        public void SetTokenId(string tokenId)
        {
            TokenId.Value = tokenId;
        }
    }
}
