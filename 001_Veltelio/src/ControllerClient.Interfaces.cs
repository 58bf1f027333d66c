/*
 * Declares the contracts the controller client side works through: a client that can be
 * disconnected and reports its connection state, message parsers that can chain to a base parser,
 * an object store looked up by integer key, and a logger with one method per severity. The flags
 * enum holds a single feature bit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Veltelio.Util;
using Timer = System.Timers.Timer;
using Veltelio.Util.OperationContext;

namespace Veltelio
{
    [Flags]
    public enum ControllerClientFeature
    {
        /// <summary>
        /// Value 16 is bit 4 alone, so it can be combined with other flag bits by bitwise OR.
        /// </summary>
        Headers = 16
    }

    public interface IControllerClient { void Disconnect();
        ControllerClient.ControllerClientConnectionState ConnectionState {get; }}

    public interface IMessageParser
    {
        IMessageParser BaseMessageParser { get; set; }

        Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPos);
    }

    public interface IObjectsHandler
    {
        bool IsObjectsExist();

        HashSet<ControllerObject> TryToGetObjects(int key);

        void ProceedLatestFuncUpdates(int funcShortId, ControllerObjectType funcType, string funcName,
                              ControllerMessage message);
    }
}

namespace Veltelio.ControllerLogger
{
    public interface IControllerLogger
    {
        void LogMessage(string message);
        void LogInfo(string message);
        void LogError(string message);
        void LogWarning(string message);
        void LogDebug(string message);
        void LogException(Exception ex, string message);
    }
}
