/*
 * Receives controller commands and either acts on them or logs them. A project update starts one
 * background rehash of the project data. Log and status commands are forwarded through the
 * multiplexing client without waiting, and the remaining commands are only written to the debug
 * log. Every handler is virtual, so a subclass can replace it.
 */
using Veltelio.ControllerLogger;
using static Veltelio.ProjectData;
using Veltelio.Util;
using System;
using System.Threading.Tasks;

namespace Veltelio.Commands
{
    public class CommandInvoker : ICommandInvoker
    {
        private IControllerLogger _logger;
        private MultiplexingControllerClient _client;

        /// <summary>
        /// True while a rehash runs; a project update that arrives meanwhile is dropped, not
        /// queued.
        /// </summary>
        private bool _isProjectUpdateInProgress;

        public CommandInvoker(IControllerLogger logger, MultiplexingControllerClient client)
        {
            _logger = logger;
            _client = client;
        }

        public virtual void OnUpdateProject()
        {
            if (_isProjectUpdateInProgress)
            {
                return;
            }
            _isProjectUpdateInProgress = true;

            // The timestamp is read now, on the caller's thread, before the background task
            // starts.
            ProjectModifiedEventArgs modifiedArgs = new ProjectModifiedEventArgs(Global.ProjectModifiedTimestamp, null);
            AsyncHelper.RunBackgroundTask(async () =>
            {
                try
                {
                    await Global.RehashAsync(modifiedArgs);
                }
                finally
                {
                    // Cleared in finally, so a rehash that throws does not block all later
                    // updates.
                    _isProjectUpdateInProgress = false;
                }
            }, true);
        }

        public virtual void OnSendFatalLog(string mac, string[] message)
        {
            // Fire and forget: the returned task is not awaited, and the ?. skips the send when no
            // client was given.
            Task.Run(() => _client?.SendLogCCAsync(mac, message));
        }

        public virtual void OnLogState(string mac, string[] message)
        {
            Task.Run(() => _client?.SendLogCCAsync(mac, message));
        }

        public virtual void OnWriteLogLine(string message)
        {
            _logger?.LogDebug("WriteLogLine: " + message);
        }

        public virtual void OnGetStatus(string message)
        {
            // The status text is echoed through the client in the same fire-and-forget way.
            Task.Run(() => _client?.EchoAllCCAsync(message));
        }

        // The commands below concern the app itself; the library only logs them, and an app
        // overrides the ones it acts on.
        public virtual void OnUpdatePanelInfo()
        {
            _logger?.LogDebug("UpdatePanelInfo");
        }

        public virtual void OnUpdateZoneInfo()
        {
            _logger?.LogDebug("UpdateZoneInfo");
        }

        public virtual void OnQuitApp()
        {
            _logger?.LogDebug("QuitApp");
        }

        public virtual void OnDebugLog(bool isOn)
        {
            _logger?.LogDebug("DebugLog: " + isOn);
        }

        public virtual void OnShowMessage(string message)
        {
            _logger?.LogDebug("ShowMessage: " + message);
        }

        public virtual void OnUpdateSoftware(string url)
        {
            _logger?.LogDebug("UpdateSoftware: " + url);
        }
    }
}
