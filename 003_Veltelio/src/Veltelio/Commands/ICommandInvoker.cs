/*
 * Declares one handler per command an implementer must accept, covering project, panel and zone
 * refreshes, logging and status output, messages, quitting, and a software update from a URL.
 */
namespace Veltelio.Commands {
  public interface ICommandInvoker {
    void OnUpdateProject();
    void OnUpdatePanelInfo();
    void OnUpdateZoneInfo();
    void OnQuitApp();
    void OnSendFatalLog(string mac, string[] message);
    void OnDebugLog(bool isOn);
    void OnShowMessage(string message);
    void OnLogState(string mac, string[] message);
    void OnWriteLogLine(string message);
    void OnGetStatus(string message);
    void OnUpdateSoftware(string url);
  }
}
