using System;

namespace Veltelio.Util.OperationContext
{
    /// <summary>
    /// This class provides methods to store and retrieve properties associated with the current WCF or 440 request A set
    /// of default/common properties can be used with standard setters and getters, or you can provide a custom
    /// IOperationContextProvider to extend this class. Simply use Init() to set your custom provider before use.
    /// </summary>
    public class OperationContext
    {
        /// <summary>
        /// With the default provider, setters do nothing and getters return null, so
        /// DoubleAsyncTask sees a null operation id.
        /// </summary>
        private static IOperationContextProvider _provider = new NullOperationContextProvider();


        public static string AppVersion
        {
            set { _provider.SetApplicationVersion(value); }
            get { return _provider.GetApplicationVersion(); }
        }

        public static string OperationId
        {
            set { _provider.SetOperationId(value); }
            get { return _provider.GetOperationId(); }
        }

        public static Guid? AuthenticatedUserId
        {
            set { _provider.SetAuthenticatedUserId(value); }
            get { return _provider.GetAuthenticatedUserId(); }
        }

        public static string ComponentName
        {
            set { _provider.SetComponentName(value); }
            get { return _provider.GetComponentName(); }
        }

        public static string TokenId
        {
            set { _provider.SetTokenId(value); }
            get { return _provider.GetTokenId(); }
        }

        /// <summary>
        /// Passing null goes back to the provider that stores nothing, so it never has to be
        /// null-checked.
        /// </summary>
        public static void Init(IOperationContextProvider operationContextProvider)
        {
            if (operationContextProvider == null)
                _provider = new NullOperationContextProvider();
            else
                _provider = operationContextProvider;
        }
    }
}
