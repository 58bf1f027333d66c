// Named by usings in AppCallsClient.cs and AppDevicesClient.Rpc.cs; nothing in them is used.
namespace Veltelio.SolbeRen.UnityWebService.Client.Extension
{
}

namespace Veltelio
{
	public static class App
	{
	}
}
