using System;

namespace Veltelio.Util.OperationContext
{
	/// <summary>
	/// Represents an implementation-agnostic, general purpose operation context. Use this type to get and set
	/// peroperty values without knowing the underlying platform or runtime.
	/// </summary>
	public class OperationContext
	{
		/// <summary>
		/// Holds the current application/component version.
		/// </summary>
		public static string AppVersion
		{
			// Every property forwards straight to the current provider; values set before Init are
			// dropped and not carried over when Init swaps providers.
			get => _provider.GetApplicationVersion();
			set => _provider.SetApplicationVersion(value);
		}

		/// <summary>
		/// Holds the current correlation/transaction ID.
		/// </summary>
		public static string OperationId
		{
			get => _provider.GetOperationId();
			set => _provider.SetOperationId(value);
		}

		/// <summary>
		/// Holds the current authenticated user id.
		/// </summary>
		public static Guid? AuthenticatedUserId
		{
			get => _provider.GetAuthenticatedUserId();
			set => _provider.SetAuthenticatedUserId(value);
		}

		/// <summary>
		/// Holds the current component name.
		/// </summary>
		public static string ComponentName
		{
			get => _provider.GetComponentName();
			set => _provider.SetComponentName(value);
		}

		/// <summary>
		/// Holds the current access token id.
		/// </summary>
		public static string TokenId
		{
			get => _provider.GetTokenId();
			set => _provider.SetTokenId(value);
		}

		/// <summary>
		/// Initializes global implementation of the Operation Context. Register the concrete implementation
		/// at startup (e.g. Startup.cs or Program.cs).
		/// </summary>
		/// <param name="operationContextProvider">Provider instance to use.</param>
		public static void Init(IOperationContextProvider operationContextProvider)
		{
			// Passing null restores the do-nothing provider rather than leaving a null field, so
			// the static properties never throw on access.
			if (operationContextProvider != null)
				_provider = operationContextProvider;
			else
				_provider = new NullOperationContextProvider();
		}

		/// <summary>
		/// Starts as the do-nothing provider, so properties read before Init return null instead of
		/// failing.
		/// </summary>
		private static IOperationContextProvider _provider = new NullOperationContextProvider();
	}
}
