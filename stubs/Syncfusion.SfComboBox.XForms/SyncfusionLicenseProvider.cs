// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider. It accepts nothing: the key passed
// is neither checked nor kept, and no key is ever made, so the app stays unlicensed.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
