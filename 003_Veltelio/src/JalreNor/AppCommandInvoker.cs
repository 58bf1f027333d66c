using System.Threading;
using Veltelio;
using Veltelio.Commands;
using Veltelio.ControllerLogger;

namespace JalreNor
{
    /// <summary>
    /// The controller's commands that concern the app, done by the app's own code; the library's
    /// commands run as CommandInvoker has them.
    /// </summary>
    public class AppCommandInvoker : CommandInvoker
    {
        public AppCommandInvoker(IControllerLogger logger, MultiplexingControllerClient client) : base(logger, client)
        {
        }

        public override void OnUpdatePanelInfo()
        {
            _ = App.Client?.CheckClientDeviceDetailsAsync();
        }

        public override void OnUpdateZoneInfo()
        {
            _ = App.Client?.GetZoneDisplayInfoAsync();
        }

        public override void OnQuitApp()
        {
            Utils.NativeService.QuitApp();
        }

        public override void OnDebugLog(bool isOn)
        {
            BackLog.SetDebugLogEnabled(isOn);
        }

        public override void OnShowMessage(string message)
        {
            UIUtils.ShowToast(message);
        }

        public override void OnUpdateSoftware(string url)
        {
            _ = App.Client?.DownloadAndInstallSoftwareAsync(url, CancellationToken.None);
        }
    }
}
