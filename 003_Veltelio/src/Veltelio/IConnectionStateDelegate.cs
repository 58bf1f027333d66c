/*
 * Declares callbacks for a connection-state listener; only OnCommandReceived returns a Task,
 * letting callers await command handling.
 */
namespace Veltelio {
  public interface IConnectionStateDelegate {
    void OnClientStateChanged();
    void OnInvalidToken();
    void OnConnected();
    void OnAppCommands(ControllerClient.AppCommandsEventArgs e);
    void OnSendlog(ControllerClient.SendlogEventArgs e);
    System.Threading.Tasks.Task OnCommandReceived(ControllerClient.CommandEventArgs e);
  }
}
