using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalreNor
{
    /// <summary>
    /// What the running app knows about itself: the login in use and the panel's network identity.
    /// The panel's MAC and address are kept in secure storage, where setup reads the MAC again.
    /// </summary>
    public class AppData
    {
        public static AppData Global { get; } = new AppData();

        public Login Login { get; set; }

        public string IpAddress { get; private set; }

        public async Task SetAsync(string deviceId, string ipAddress)
        {
            IpAddress = ipAddress;
            await SecureStorage.SetAsync("deviceid_mac", deviceId ?? string.Empty).ConfigureAwait(false);
            await SecureStorage.SetAsync("ipaddress", ipAddress ?? string.Empty).ConfigureAwait(false);
        }

        public async Task RestoreAsync()
        {
            IpAddress = await SecureStorage.GetAsync("ipaddress").ConfigureAwait(false);
        }

        public void Clear()
        {
            Login = null;
            IpAddress = null;
        }
    }
}
