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
    /// <summary>
    /// Values are bit masks and can be combined.
    /// </summary>
    [Flags]
    public enum ControllerClientFeature
    {
        Headers = 16
    }

    public interface IControllerClient { void Disconnect();
        ControllerClient.ControllerClientConnectionState ConnectionState {get; }}

    /// <summary>
    /// Bit flags, so an object can be, for example, Requested and Changing at once.
    /// </summary>
    [Flags]
    public enum ControllerObjectDataState
    {
        Requested = 1,
        Received = 2,
        Disconnected = 4,
        Changing = 8
    }

    public enum ControllerObjectType
    {
        /// <summary>
        /// Values are the numeric type codes the controller uses and must not be renumbered.
        /// </summary>
        NotDefined = -1,
        Text = 1,
        Switch = 2,
        Picture = 3,
        Timer = 4,
        Remote = 5,
        PushSwitch = 6,
        Thermostat = 7,
        Relay = 8,
        Display = 9,
        TemperatureSensor = 10,
        Input = 11,
        Email = 12,
        Delay = 13,
        InfraredOutput = 14,
        PageLink = 15,
        RS232Output = 16,
        HttpPost = 17,
        MessageInput = 18,
        IPPhone = 19,
        RS232Input = 20,
        Dimmer = 21,
        Sound = 22,
        Memory = 23,
        Socket = 24,
        Macro = 25,
        Match = 26,
        PinCode = 27,
        /// <summary>
        /// NOTE: IO and DB object are actually 28 and 30 in pirates; 1.14.6 introduces compatability feature to allow
        /// version passing; however this is tricky; the funcList holds both db and io in the array position
        /// of db; the workaround is to *not* allow both in the same project.
        /// </summary>
        IO = 28,
        /// <summary>
        /// Buffer sits between IO and Db, so IO and Db are not next to each other in numbering.
        /// </summary>
        Buffer = 29,
        Db = 30,
        MemoryString = 31,
        SmsOutput = 32,
        Alarm = 33,
        ExternalThermostat = 34,
        SystemEvent = 35,
        AnalogRelay = 36,
    }

    public interface IControllerLogger
    {
        void LogMessage(string message);
        void LogInfo(string message);
        void LogError(string message);
        void LogWarning(string message);
        void LogDebug(string message);
        void LogException(Exception ex, string message);
    }

    public interface IMessageParser
    {
        IMessageParser BaseMessageParser { get; set; }

        /// <summary>
        /// iPos is the position in the message where parsing starts for strOperation.
        /// </summary>
        Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPos);
    }

    public interface IObjectsHandler
    {
        bool IsObjectsExist();

        /// <summary>
        /// The key is the short object id; the name suggests an absent key yields null.
        /// </summary>
        HashSet<ControllerObject> TryToGetObjects(int key);

        void ProceedLatestFuncUpdates(int funcShortId, ControllerObjectType funcType, string funcName,
                              ControllerMessage message);
    }
}
