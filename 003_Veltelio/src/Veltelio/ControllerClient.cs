/*
 * Keeps one TCP connection, optionally wrapped in TLS, to a remote controller and exchanges framed
 * text messages over it, reconnecting from a background loop whenever the socket drops. Outgoing
 * text is cut into 3700-character runs and queued. A single send loop drains the queue, writing
 * each frame under a semaphore that it shares with reconnect and cleanup. Each transition to
 * Connected makes OnStateChanged start a ping timer and a reader loop. The reader decodes frames
 * byte by byte and passes each one to an external parser or to ParseMessageAsync, which updates
 * ControllerObject data from RSN and SSN lines and turns other command words into public events.
 * State changes are published through OnConnectionStateChanged, which both outside subscribers and
 * the class's own OnStateChanged observe.
 */
namespace Veltelio
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Veltelio.ControllerLogger;
    using Veltelio.Util;
    using Veltelio.Util.OperationContext;
    using Timer = System.Threading.Timer;

    public class ControllerClient : IDisposable
    {
        /// <summary>
        /// Interval between pings, and also the wait before the first ping after StartPinging. When
        /// the matching PONG arrives, the measured round-trip time is passed to PingReply.
        /// </summary>
        protected static readonly TimeSpan PingPeriod = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Bytes that ReadMessageAsync treats as frame markers. Bytes read before the first of them
        /// are dropped. After that, each of them switches collection to the message body and
        /// becomes the message type. The array is static, public and writable, so any change to it
        /// affects the reader of every client in the process.
        /// </summary>
        public static byte[] StartReadBytes = new byte[] { 1, 5, 6, 7 };

        /// <summary>
        /// Fixed pause after a failed connect attempt before the loop in Start tries again. It is
        /// separate from the one-shot delay that OnConnectionProblem sets for the next pass.
        /// </summary>
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Outgoing parts in send order. WriteMessage callers enqueue and the send loop peeks and
        /// dequeues, always under a lock on this queue. A part is removed only after its write
        /// succeeded, so a part whose write threw stays at the head and is the first one tried on
        /// the next pass.
        /// </summary>
        private readonly Queue<MessageTask> _messageQueue = new Queue<MessageTask>();

        /// <summary>
        /// Holds the send loop that drains _messageQueue. WriteMessage installs the loop only when
        /// HasTask is false and pokes it on every call. Start also pokes it after each successful
        /// connect.
        /// </summary>
        private readonly DoubleAsyncTask _sendMessages = new DoubleAsyncTask();

        /// <summary>
        /// Set by ParseMessageAsync while it handles an RSN or SSN line. It is read at
        /// RecordLatestUpdate to decide whether LatestFuncUpdates gets the line. It is reset at the
        /// start of every message, so it never carries over from the previous one.
        /// </summary>
        private bool _isFuncUpdate;

        /// <summary>
        /// Records whether the last connect attempt succeeded. While it is true, Start reuses the
        /// current port index; while it is false, it steps through the port list. Its initial value
        /// of true makes the very first attempt use the first port.
        /// </summary>
        private bool _portOk = true;

        /// <summary>
        /// Latch so that a message containing "magic" raises ProfileError only once. While the
        /// latch is set, such messages fall through to the normal word dispatch. Setting it back to
        /// false re-arms the report.
        /// </summary>
        public bool ProfileErrorReported;

        /// <summary>
        /// Collects HueResponseBlock text between a 0000 block, which restarts it, and a 9999
        /// block, which publishes it. It stays null until the first 0000 block arrives.
        /// </summary>
        protected StringBuilder HueResponse;

        /// <summary>
        /// Created by the first StartPinging and kept for the whole life of the client. StopPinging
        /// only disarms it, so it can be armed again.
        /// </summary>
        private Timer _pingTimer;

        /// <summary>
        /// Guid of the latest ping. A PONG counts only if it carries this exact guid, so a reply to
        /// an older ping that arrives after a newer ping has been sent is ignored.
        /// </summary>
        internal Guid PingGuid;

        /// <summary>
        /// UTC send time of the latest ping. Subtracting it from PongGuidTime, which is set on the
        /// matching reply, gives the latency passed to PingReply.
        /// </summary>
        internal DateTime PingGuidTime;
        internal DateTime PongGuidTime;

        /// <summary>
        /// Maximum number of characters in one run cut by GetMessageTaskParts. It counts string
        /// characters, not encoded bytes, and it does not include the Messagepart prefix added to
        /// split messages.
        /// </summary>
        private const int MaxMessageLength = 3700;

        /// <summary>
        /// One-slot lock over _tcpClient and _stream. Every frame write, every reconnect pass,
        /// every cleanup and OnConnectionProblem takes it, so a write never touches a stream that
        /// is being replaced or closed. SemaphoreSlim is not reentrant, which is why
        /// WriteMessageToServer can be told that its caller already holds it.
        /// </summary>
        private readonly SemaphoreSlim _streamSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// When true, every frame begins with a Normal-typed header containing "oid " and the
        /// operation id that was captured when the text was queued.
        /// </summary>
        protected bool SendHeaders = false;

        /// <summary>
        /// Latest RSN or SSN text for each object id, filled only while IsAllowLatestFuncUpdates is
        /// true. CleanClientAfterRehash empties it, and that also happens on every UpdateProject
        /// command.
        /// </summary>
        public ConcurrentDictionary<int, FuncStruc> LatestFuncUpdates = new ConcurrentDictionary<int, FuncStruc>();

        /// <summary>
        /// One TryConnect call's signal and outcome. Each call has its own, so links connecting at
        /// once, or a late callback from a timed-out attempt, never read another's result.
        /// </summary>
        private class ConnectAttempt
        {
            public TcpClient Client;
            public bool IsSocketConnected = false;
            public readonly ManualResetEvent ThreadSynchObject = new ManualResetEvent(false);
            public Exception SocketException;
        }

        /// <summary>
        /// Stores the settings, uses the given logger or creates an internal one, subscribes
        /// OnStateChanged and starts the connect loop at once. Because Start runs inside the
        /// constructor, the background loop can reach its first attempt before the caller assigns
        /// Handshake, FlushQueueOnReconnect or Objects. A value set later is then only seen from
        /// the next attempt on.
        /// </summary>
        public ControllerClient(string host, int[] ports, Encoding encoding, bool useTls,
            IControllerLogger logger = null, IMessageParser messageParser = null)
        {
            Host = host;
            _port = ports;
            Encoding = encoding;
            _useTls = useTls;
            _messageParser = messageParser;

            if (logger == null)
            {
                ControllerLogger = new ControllerLoggerImplementation();
                ControllerLogger.LogInfo(GetType().Name + "Client started with internal Logger");
            }
            else
            {
                ControllerLogger = logger;
                ControllerLogger.LogInfo(GetType().Name + " started with external Logger");
            }

            // Removing the handler before adding it keeps exactly one subscription, so each
            // transition starts one timer and one reader.
            ConnectionStateChanged -= OnStateChanged;
            ConnectionStateChanged += OnStateChanged;
            // ClientHash tags log lines and debug events. The prefix separates TrafficServerClient
            // instances from other clients, and the number is this object's hash code, which need
            // not be unique across clients.
            ClientHash = (this is TrafficServerClient ? "TS:" : "CT:") + GetHashCode().ToString();

            Start();
        }

        /// <summary>
        /// Initial is the value ConnectionState holds before the first transition.
        /// ShouldReportDisconnect treats Initial the same way as Connected.
        /// </summary>
        public enum ControllerClientConnectionState
        {
            Initial = 0,
            Disconnected = 1,
            Connecting = 2,
            Reconnecting = 3,
            Connected = 4
        }

        public delegate void ControllerClientConnectionStateChangedEventHandler(object sender,
            ControllerClientConnectionState from, ControllerClientConnectionState to,
            Exception e);

        /// <summary>
        /// Raised by OnConnectionStateChanged on whatever thread changed the state. That can be the
        /// connect loop in Start, the send loop through OnConnectionProblem, or any caller of
        /// OnConnectionProblem.
        /// </summary>
        public event ControllerClientConnectionStateChangedEventHandler ConnectionStateChanged;

        public event DebugMessageFromClientEventHandler DebugMessageFromClient;

        public event ProfileErrorEventHandler ProfileError;

        public event ConnectionAnnouncementEventHandler ConnectionAnnouncement;

        public event HueResponseEventHandler HueResponseAnnouncement;

        public event DeviceDiscoveryEventHandler DeviceDiscovery;

        public event LoginResponseEventHandler LoginResponseAnnouncement;

        public event LoginResponseEventHandler ServerDiscovered;

        public event ErrorResponseEventHandler ErrorResponseAnnouncement;

        public event AppCommandsEventHandler AppCommandsAnnouncement;

        public event SendlogEventHandler Sendlog;

        public event CommandEventHandler CommandReceived;

        public string Host { get; set; }
        public IControllerLogger ControllerLogger { get; protected set; }
        public string ClientHash { get; set; }
        public bool IsController { get; set; }

        /// <summary>
        /// Only OnConnectionStateChanged writes this property. The send loop reads it before each
        /// part and stops as soon as it is anything other than Connected.
        /// </summary>
        public ControllerClientConnectionState ConnectionState { get; private set; }

        /// <summary>
        /// When true, every successful connect drops all queued parts before Connected is
        /// announced, so text written while offline is never sent.
        /// </summary>
        public bool FlushQueueOnReconnect { private get; set; } = false;

        /// <summary>
        /// Text written as one frame right after the TCP connect and any TLS setup, before
        /// Connected is announced. When it is null, nothing is sent.
        /// </summary>
        public string Handshake { private get; set; }

        /// <summary>
        /// Turns on recording of RSN and SSN lines into LatestFuncUpdates at RecordLatestUpdate.
        /// </summary>
        public bool IsAllowLatestFuncUpdates { get; set; } = false;

        /// <summary>
        /// Stores the new state before raising the event, so handlers, including OnStateChanged,
        /// already read the new value from ConnectionState. When Start raises Connected or the
        /// Reconnecting that follows a failed attempt, it is still holding _streamSemaphore.
        /// </summary>
        private void OnConnectionStateChanged(ControllerClientConnectionState to, Exception e = null)
        {
            var from = ConnectionState;
            ConnectionState = to;
            ControllerLogger?.LogInfo($"OnConnectionStateChanged: {GetType().FullName} -- {from} -> {to}");
            ConnectionStateChanged?.Invoke(this, from, to, e);
        }

        /// <summary>
        /// Raised for every frame the reader decodes, before any parsing, together with this
        /// client's ClientHash.
        /// </summary>
        private void OnDebugMessageFromClient(ControllerMessage message, string clientHash)
        {
            DebugMessageFromClient?.Invoke(this, new DebugMessageFromClientEventArgs(message, clientHash));
        }

        public void OnProfileError(ControllerMessage message)
        {
            ProfileError?.Invoke(this, new ProfileErrorEventArgs(message));
        }

        public void OnConnectionAnnouncement(ControllerMessage message)
        {
            ConnectionAnnouncement?.Invoke(this, new ConnectionAnnouncementEventArgs(message));
        }

        /// <summary>
        /// Carries no data. ConnectMessage only signals that OnConnectMessage was called.
        /// </summary>
        public class ConnectMessageEventArgs : EventArgs
        {
            public ConnectMessageEventArgs()
            {

            }
        }

        public event ConnectMessageEventHandler ConnectMessage;

        public delegate void ConnectMessageEventHandler(object sender, ConnectMessageEventArgs e);

        public void OnConnectMessage()
        {
            ConnectMessage?.Invoke(this, new ConnectMessageEventArgs());
        }

        public void OnHueResponseAnnouncement(ControllerMessage message)
        {
            HueResponseAnnouncement?.Invoke(this, new HueResponseEventArgs(message));
        }

        public void OnDeviceDiscovery(ControllerMessage message, DiscoveredDeviceType discoveredDeviceType)
        {
            DeviceDiscovery?.Invoke(this, new DeviceDiscoveryEventArgs(message, discoveredDeviceType));
        }

        public void OnLoginResponseAnnouncement(ControllerMessage message)
        {
            LoginResponseAnnouncement?.Invoke(this, new LoginResponseEventArgs(message));
        }

        public void OnServerDiscovered(ControllerMessage message)
        {
            ServerDiscovered?.Invoke(this, new LoginResponseEventArgs(message));
        }

        public void OnErrorResponseAnnouncement(ControllerMessage message)
        {
            ErrorResponseAnnouncement?.Invoke(this, new ErrorResponseEventArgs(message));
        }

        public void OnAppCommandsAnnouncement(ControllerMessage message)
        {
            AppCommandsAnnouncement?.Invoke(this, new AppCommandsEventArgs(message));
        }

        public void OnSendlog(ControllerMessage message)
        {
            Sendlog?.Invoke(this, new SendlogEventArgs(message));
        }
        public void OnCommandReceived(ControllerMessage message, CommandType commandType, string id, string parameter)
        {
            CommandReceived?.Invoke(this, new CommandEventArgs(message, commandType, id, parameter));
        }

        /// <summary>
        /// The UTC timestamp is taken when the args are built. The reader builds them right after
        /// decoding a frame, so the time marks arrival rather than the moment a handler runs.
        /// </summary>
        public class DebugMessageFromClientEventArgs : EventArgs
        {
            public DebugMessageFromClientEventArgs(ControllerMessage controllerMessage, string clientHash)
            {
                ControllerMessage = controllerMessage;
                ClientHash = clientHash;
                TimeStampUtc = DateTime.UtcNow;
            }

            public ControllerMessage ControllerMessage { get; protected set; }

            public string ClientHash { get; protected set; }
            public DateTime TimeStampUtc { get; }
        }

        public class ProfileErrorEventArgs : EventArgs
        {
            public ProfileErrorEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public class ConnectionAnnouncementEventArgs : EventArgs
        {
            public ConnectionAnnouncementEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public class HueResponseEventArgs : EventArgs
        {
            public HueResponseEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public class DeviceDiscoveryEventArgs : EventArgs
        {
            public DeviceDiscoveryEventArgs(ControllerMessage controllerMessage,
                DiscoveredDeviceType discoveredDeviceType)
            {
                ControllerMessage = controllerMessage;
                DiscoveredDeviceType = discoveredDeviceType;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
            public DiscoveredDeviceType DiscoveredDeviceType { get; protected set; }
        }

        public class LoginResponseEventArgs : EventArgs
        {
            public LoginResponseEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public class ErrorResponseEventArgs : EventArgs
        {
            public ErrorResponseEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public class AppCommandsEventArgs : EventArgs
        {
            public AppCommandsEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public class SendlogEventArgs : EventArgs
        {
            public SendlogEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }
        public class CommandEventArgs : EventArgs
        {
            public CommandEventArgs(ControllerMessage controllerMessage, CommandType commandType, string id, string parameter)
            {
                ControllerMessage = controllerMessage;
                CommandType = commandType;
                Id = id;
                Parameter = parameter;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
            public CommandType CommandType { get; protected set; }
            public string Id { get; protected set; }
            public string Parameter { get; protected set; }
        }


        public delegate void DebugMessageFromClientEventHandler(object sender, DebugMessageFromClientEventArgs e);

        public delegate void ProfileErrorEventHandler(object sender, ProfileErrorEventArgs e);

        public delegate void ConnectionAnnouncementEventHandler(object sender, ConnectionAnnouncementEventArgs e);

        public delegate void HueResponseEventHandler(object sender, HueResponseEventArgs e);

        public delegate void DeviceDiscoveryEventHandler(object sender, DeviceDiscoveryEventArgs e);

        public delegate void LoginResponseEventHandler(object sender, LoginResponseEventArgs e);

        public delegate void ErrorResponseEventHandler(object sender, ErrorResponseEventArgs e);

        public delegate void AppCommandsEventHandler(object sender, AppCommandsEventArgs e);

        public delegate void SendlogEventHandler(object sender, SendlogEventArgs e);
        public delegate void CommandEventHandler(object sender, CommandEventArgs e);
        /// <summary>
        /// Receives the time between sending a ping and receiving its matching PONG.
        /// </summary>
        public delegate void PingReplyHandler(TimeSpan latency);

        protected event PingReplyHandler PingReply;

        /// <summary>
        /// Converts each word to a double if it parses as one, otherwise to an int, otherwise keeps
        /// the original string. The double attempt comes first, so a word accepted by both parsers
        /// ends up as a double. An empty input gives an empty result. RSN and SSN use it for every
        /// word after the sixth.
        /// </summary>
        private static object[] TryParseIt(string[] inputs)
        {
            List<object> objects = new List<object>();
            for (int index = 0; index < inputs.Count(); index++)
            {
                if (inputs[index].TryParseInvariantDouble(out var parseDouble))
                {
                    objects.Add(parseDouble);
                    continue;
                }

                if (inputs[index].TryParseInvariantInt(out var parseInt))
                {
                    objects.Add(parseInt);
                    continue;
                }

                objects.Add(inputs[index]);
            }

            return objects.ToArray();
        }

        /// <summary>
        /// Handles one decoded message. Only Command-type messages are examined. Checks run in a
        /// fixed order: the connect greeting, then a server announcement, then the one-time profile
        /// error, then dispatch on the first word. RSN and SSN lines update objects in Objects;
        /// most other words raise the matching event. Start's reader skips this method entirely
        /// when an external IMessageParser was supplied.
        /// </summary>
        protected virtual async Task ParseMessageAsync(ControllerMessage message)
        {
            // funcShortId stays -1 unless an RSN or SSN id parses, and funcName and funcType stay
            // empty unless their fields are read. These three values feed LatestFuncUpdates.
            _isFuncUpdate = false;
            int funcShortId = -1;
            ControllerObjectType funcType = ControllerObjectType.NotDefined;
            string funcName = string.Empty;
            ControllerLogger?.LogDebug("[" + ClientHash + "] >>>>> " + message.Value);
            // Makes the rest of the method run as a continuation instead of running synchronously
            // inside the reader's call.
            await Task.Yield();
            if (message.Type == (byte)ControllerMessage.ControllerMessageType.Command)
            {
                string messageValue = message.Value;
                // A connect greeting that arrives while the client is not yet Connected queues one
                // "d_obj <id>" line per key in Objects.Data and then marks every object Requested.
                // This is the same work RequestObjectsUpdates does.
                if (Objects != null && ConnectionState != ControllerClientConnectionState.Connected &&
                    messageValue.StartsWith("<connect ", StringComparison.OrdinalIgnoreCase))
                {
                    WriteMessages(Objects.Data
                        .Select(o => "d_obj " + o.Key.ToInvariantString())
                        .ToList());
                    for (var index = 0; index < Objects.Data.Count; index++)
                    {
                        var pair = Objects.Data.ElementAt(index);
                        foreach (var controllerObject in pair.Value)
                        {
                            controllerObject.Set(controllerObject.Name, controllerObject.Type,
                                controllerObject.Enabled, controllerObject.State,
                                controllerObject.DataState | ControllerObjectDataState.Requested);
                        }
                    }
                }
                else if (messageValue.StartsWith("FW=") &&
                         messageValue.IndexOf("http=", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // A line that starts with FW= and contains http= anywhere, in any case, is
                    // passed on as a server announcement and is not dispatched by word.
                    ServerDiscoveredProcessing(message);
                }
                else if (!ProfileErrorReported &&
                         message.Value.IndexOf("magic", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // This check comes before the word dispatch, so the first command containing
                    // magic in any case is consumed here, whatever its first word is.
                    OnProfileError(message);
                    ProfileErrorReported = true;
                }
                else
                {
                    // The text up to the first space selects the handler. A message that has no
                    // space goes to the restored_finished check at the end instead.
                    int firstSpaceIndex = messageValue.IndexOf(' ');
                    if (firstSpaceIndex != -1)
                    {
                        string operation = messageValue.Substring(0, firstSpaceIndex);
                        switch (operation)
                        {
                            // RSN fields are separated by spaces: id, name, type number, enabled
                            // (any non-zero value means true), state, then value words. For
                            // example, "RSN 12 Lamp 3 1 4 55" gives id 12, name Lamp, type 3,
                            // enabled true and state 4, with the value text starting at index 18.
                            // Only objects already marked Received are updated, and the
                            // Invalidated flag is cleared on each one.
                            case "RSN":
                            {
                                //<RSN 738 TestFOH 512>
                                _isFuncUpdate = true;
                                if (Objects != null)
                                {
                                    int secondSpaceIndex = messageValue.IndexOf(' ', firstSpaceIndex + 1);
                                    if (secondSpaceIndex != -1)
                                    {
                                        if (messageValue.Substring(firstSpaceIndex + 1,
                                                secondSpaceIndex - (firstSpaceIndex + 1))
                                            .TryParseInvariantInt(out int num))
                                        {
                                            funcShortId = num;
                                            // An unknown id returns from the whole method, so
                                            // RecordLatestUpdate is skipped for this message.
                                            Objects.Data.TryGetValue(num, out HashSet<ControllerObject> hashSetPlayback);
                                            if (hashSetPlayback == null)
                                            {
                                                return;
                                            }

                                            // Only objects that have had their full data
                                            // (Received) take RSN updates. The query is lazy, so
                                            // Count and ElementAt re-run the filter on every pass
                                            // of the loop.
                                            var o1 = hashSetPlayback.Where(o =>
                                                (o.DataState & ControllerObjectDataState.Received) ==
                                                ControllerObjectDataState.Received);

                                            // Every object re-reads the same text starting at the
                                            // end of the id. That is why the index is reset to
                                            // startIndex at NextRsnObject.
                                            for (int z = 0; z < o1.Count(); z++)
                                            {
                                                ControllerObject controllerObject = o1.ElementAt(z);
                                                string name1 = controllerObject.Name;
                                                ControllerObjectType type1 = controllerObject.Type;
                                                bool isEnabled1 = controllerObject.Enabled;
                                                int state1 = controllerObject.State;
                                                // startIndex remembers the space after the id so
                                                // each object parses from that point. przedzialDo
                                                // always holds the space just before the field being
                                                // read.
                                                int startIndex = secondSpaceIndex;
                                                int przedzialDo = secondSpaceIndex;
                                                // Each IndexOf finds the space that ends the next
                                                // field. A result of -1 means this field is the last
                                                // word or is missing, and the nested ifs stop there,
                                                // so the later fields keep the object's current
                                                // values.
                                                secondSpaceIndex = messageValue.IndexOf(' ', secondSpaceIndex + 1);
                                                if (secondSpaceIndex != -1)
                                                {
                                                    name1 = messageValue.Substring(przedzialDo + 1,
                                                        secondSpaceIndex - (przedzialDo + 1));
                                                    funcName = name1;
                                                    przedzialDo = secondSpaceIndex;
                                                    secondSpaceIndex = messageValue.IndexOf(' ', secondSpaceIndex + 1);
                                                    if (secondSpaceIndex != -1)
                                                    {
                                                        if (messageValue.Substring(przedzialDo + 1,
                                                                secondSpaceIndex - (przedzialDo + 1))
                                                            .TryParseInvariantInt(out num))
                                                        {
                                                            type1 = (ControllerObjectType)num;
                                                            // RSN writes the parsed type onto the object itself.
                                                            // The type checks below that read
                                                            // controllerObject.Type therefore already see the
                                                            // new type.
                                                            controllerObject.Type = type1;
                                                            funcType = type1;
                                                        }

                                                        przedzialDo = secondSpaceIndex;
                                                        secondSpaceIndex = messageValue.IndexOf(' ', secondSpaceIndex + 1);
                                                        if (secondSpaceIndex != -1)
                                                        {
                                                            if (messageValue.Substring(przedzialDo + 1,
                                                                    secondSpaceIndex - (przedzialDo + 1))
                                                                .TryParseInvariantInt(out num))
                                                            {
                                                                isEnabled1 = num != 0;
                                                            }

                                                            przedzialDo = secondSpaceIndex;
                                                            secondSpaceIndex = messageValue.IndexOf(' ', secondSpaceIndex + 1);
                                                            if (secondSpaceIndex != -1)
                                                            {
                                                                if (messageValue.Substring(przedzialDo + 1,
                                                                        secondSpaceIndex - (przedzialDo + 1))
                                                                    .TryParseInvariantInt(out num))
                                                                {
                                                                    state1 = num;
                                                                    // A Memory object takes a single value: the first
                                                                    // non-blank word after the state, read as a number
                                                                    // or a quoted string. Any other word gives null. If
                                                                    // only blanks follow the state, the scan ends
                                                                    // without a value and the Set after the nested ifs
                                                                    // applies the fields alone.
                                                                    if (controllerObject.Type == ControllerObjectType.Memory)
                                                                    {
                                                                        secondSpaceIndex++;
                                                                        for (; secondSpaceIndex < messageValue.Length; secondSpaceIndex++)
                                                                        {
                                                                            char c = messageValue[secondSpaceIndex];
                                                                            if (!char.IsWhiteSpace(c))
                                                                            {
                                                                                switch (c)
                                                                                {
                                                                                    // A leading digit or minus sign starts a number,
                                                                                    // which runs to the next whitespace. A dot anywhere
                                                                                    // in it makes it a double. "-12" gives int -12,
                                                                                    // "3.5" gives 3.5, and "1a" fails both parses and
                                                                                    // gives null.
                                                                                    case '-':
                                                                                    case '9':
                                                                                    case '8':
                                                                                    case '7':
                                                                                    case '6':
                                                                                    case '5':
                                                                                    case '4':
                                                                                    case '3':
                                                                                    case '2':
                                                                                    case '1':
                                                                                    case '0':

                                                                                        bool isDouble1 = false;
                                                                                        przedzialDo = secondSpaceIndex++;
                                                                                        for (;
                                                                                            secondSpaceIndex < messageValue.Length &&
                                                                                            !char.IsWhiteSpace(messageValue[secondSpaceIndex]);
                                                                                            secondSpaceIndex++)
                                                                                        {
                                                                                            if (messageValue[secondSpaceIndex] == '.')
                                                                                            {
                                                                                                isDouble1 = true;
                                                                                            }
                                                                                        }

                                                                                        string s = messageValue.Substring(przedzialDo,
                                                                                            secondSpaceIndex - przedzialDo);
                                                                                        if (isDouble1)
                                                                                        {
                                                                                            if (s.TryParseInvariantDouble(out double valued))
                                                                                            {
                                                                                                controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                                                    controllerObject.DataState &
                                                                                                    ~ControllerObjectDataState.Invalidated,
                                                                                                    valued);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                                                    controllerObject.DataState &
                                                                                                    ~ControllerObjectDataState.Invalidated,
                                                                                                    null);
                                                                                            }
                                                                                        }
                                                                                        else if (s.TryParseInvariantInt(out przedzialDo))
                                                                                        {
                                                                                            controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                                                controllerObject.DataState &
                                                                                                ~ControllerObjectDataState.Invalidated,
                                                                                                przedzialDo);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                                                controllerObject.DataState &
                                                                                                ~ControllerObjectDataState.Invalidated,
                                                                                                null);
                                                                                        }

                                                                                        goto NextRsnObject;
                                                                                    // A quoted value runs until a quote that is followed
                                                                                    // by a space or ends the text; any other quote is
                                                                                    // kept. For the input "a"b" followed by a space, the
                                                                                    // value is a"b. An unclosed quote takes the rest of
                                                                                    // the message.
                                                                                    case '"':

                                                                                        List<char> array2 = new List<char>();
                                                                                        secondSpaceIndex++;
                                                                                        for (; secondSpaceIndex < messageValue.Length; secondSpaceIndex++)
                                                                                        {
                                                                                            char c2 = messageValue[secondSpaceIndex];
                                                                                            if (c2 == '"')
                                                                                            {
                                                                                                if (secondSpaceIndex + 1 >= messageValue.Length ||
                                                                                                    messageValue[secondSpaceIndex + 1] == ' ')
                                                                                                {
                                                                                                    break;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    array2.Add('"');
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                array2.Add(c2);
                                                                                            }
                                                                                        }

                                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                                            controllerObject.DataState &
                                                                                            ~ControllerObjectDataState.Invalidated,
                                                                                            new string(array2.ToArray()));

                                                                                        goto NextRsnObject;
                                                                                    // Any other first character makes the code skip that
                                                                                    // word and set the value to null.
                                                                                    default:
                                                                                        secondSpaceIndex++;
                                                                                        for (;
                                                                                            secondSpaceIndex < messageValue.Length &&
                                                                                            !char.IsWhiteSpace(messageValue[secondSpaceIndex]);
                                                                                            secondSpaceIndex++)
                                                                                        {
                                                                                        }

                                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                                            controllerObject.DataState &
                                                                                            ~ControllerObjectDataState.Invalidated,
                                                                                            null);
                                                                                        goto NextRsnObject;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else if (controllerObject.Type == ControllerObjectType.ExternalThermostat ||
                                                                             controllerObject.Type == ControllerObjectType.Thermostat ||
                                                                             controllerObject.Type == ControllerObjectType.TemperatureSensor ||
                                                                             controllerObject.Type == ControllerObjectType.IO)
                                                                    {
                                                                        //wyciąganie specjalne
                                                                        var tempString = messageValue.Split(' ').Skip(6).ToArray();
                                                                        // Skip(6) drops RSN, the id, name, type, enabled and
                                                                        // state. Every later word becomes one value through
                                                                        // TryParseIt. This split always counts from the
                                                                        // start of the message, not from secondSpaceIndex,
                                                                        // and it does not treat quotes specially.
                                                                        object[] data2 = TryParseIt(tempString);

                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                            controllerObject.DataState &
                                                                            ~ControllerObjectDataState.Invalidated,
                                                                            data2);
                                                                        goto NextRsnObject;
                                                                    }
                                                                    else if (controllerObject.Type == ControllerObjectType.Delay)
                                                                    {
                                                                        // Delay objects take all value words the same way as
                                                                        // the thermostat, sensor and IO types above.
                                                                        var tempString = messageValue.Split(' ').Skip(6).ToArray();
                                                                        object[] data2 = TryParseIt(tempString);

                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                            controllerObject.DataState &
                                                                            ~ControllerObjectDataState.Invalidated,
                                                                            data2);
                                                                        goto NextRsnObject;
                                                                    }
                                                                    else if (controllerObject.Type == ControllerObjectType.MemoryString)
                                                                    {
                                                                        var tempString = messageValue.Split(' ').Skip(6).ToArray();

                                                                        // MemoryString joins the words back into one
                                                                        // string, separated by single spaces.
                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                            controllerObject.DataState &
                                                                            ~ControllerObjectDataState.Invalidated,
                                                                            string.Join(" ", tempString));
                                                                        goto NextRsnObject;
                                                                    }
                                                                    else if (type1 == ControllerObjectType.Text)
                                                                    {
                                                                        // Text objects also take every word after the sixth
                                                                        // through TryParseIt. Unlike the branches above,
                                                                        // this check reads the parsed type1.
                                                                        var tempString = messageValue.Split(' ').Skip(6).ToArray();
                                                                        object[] data2 = TryParseIt(tempString);

                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                            controllerObject.DataState &
                                                                            ~ControllerObjectDataState.Invalidated,
                                                                            data2);
                                                                        goto NextRsnObject;
                                                                    }
                                                                    else if (type1 == ControllerObjectType.Timer &&
                                                                             secondSpaceIndex + 2 < messageValue.Length &&
                                                                             messageValue[secondSpaceIndex + 1] == '7' &&
                                                                             messageValue[secondSpaceIndex + 2] == ' ')
                                                                    {
                                                                        // A Timer whose first value word is exactly 7 gets
                                                                        // the number 7 followed by each later non-blank word
                                                                        // read as hexadecimal, or null where that fails. For
                                                                        // example, the values "7 0A ff zz" give 7, 10, 255,
                                                                        // null.
                                                                        var tempString = messageValue.Substring(secondSpaceIndex + 3).Split(' ')
                                                                            .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s =>
                                                                            {
                                                                                if (int.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int val))
                                                                                {
                                                                                    return (object)val;
                                                                                }
                                                                                return null;
                                                                            });
                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                            controllerObject.DataState &
                                                                            ~ControllerObjectDataState.Invalidated,
                                                                            new object[] { 7 }.Concat(tempString).ToArray());
                                                                        goto NextRsnObject;
                                                                    }
                                                                    else if (type1 == ControllerObjectType.Timer &&
                                                                             secondSpaceIndex + 2 < messageValue.Length &&
                                                                             messageValue[secondSpaceIndex + 1] == '6' &&
                                                                             messageValue[secondSpaceIndex + 2] == ' ')
                                                                    {
                                                                        // For a Timer whose first value word is 6, spaces
                                                                        // inside double quotes first become ~ so that each
                                                                        // quoted text stays one word. Split('"') puts the
                                                                        // quoted parts at odd indexes. Since each space
                                                                        // becomes exactly one ~, the length is unchanged and
                                                                        // secondSpaceIndex still points to the same place in
                                                                        // connect.
                                                                        string[] table = messageValue.Split('"');
                                                                        for (int iTable = 0; iTable < table.Count(); iTable++)
                                                                        {
                                                                            if (iTable % 2 == 1)
                                                                            {
                                                                                table[iTable] = table[iTable].Replace(' ', '~');
                                                                            }
                                                                        }

                                                                        string connect = string.Join("\"", table);
                                                                        List<string> results = new List<string>();
                                                                        string[] split = connect.Substring(secondSpaceIndex + 3).Split(' ');
                                                                        // The words after "6 " are grouped into exactly ten
                                                                        // strings of up to nine words each, joined with
                                                                        // spaces. With 20 words the groups hold 9, 9 and 2
                                                                        // words and the remaining seven are empty strings.
                                                                        // Words beyond the ninetieth are dropped.
                                                                        for (int iSplit = 0; iSplit < 10; iSplit++)
                                                                        {
                                                                            results.Add(string.Join(" ", split.Skip(iSplit * 9).Take(9).ToArray()));
                                                                        }

                                                                        object[] data2 = results.ToArray();
                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                            controllerObject.DataState &
                                                                            ~ControllerObjectDataState.Invalidated,
                                                                            data2);
                                                                        goto NextRsnObject;
                                                                    }
                                                                }
                                                            }
                                                            else if (messageValue.Substring(przedzialDo + 1).TryParseInvariantInt(out num))
                                                            {
                                                                state1 = num;
                                                            }
                                                        }
                                                    }
                                                }

                                                // This Set is reached when a field was missing, when
                                                // the type is none of the handled ones, or when a
                                                // Memory object had only blanks after its state.
                                                // Name, type, enabled and state are applied, and no
                                                // value argument is passed.
                                                controllerObject.Set(name1, type1, isEnabled1, state1,
                                                    controllerObject.DataState & ~ControllerObjectDataState.Invalidated);

                                            NextRsnObject:
                                                secondSpaceIndex = startIndex;
                                            }
                                        }
                                    }
                                }

                                // Jumps to the shared LatestFuncUpdates step. SSN reaches the same
                                // label through its break.
                                goto RecordLatestUpdate;
                            }
                            // SSN uses the same field layout as RSN, with these differences: it
                            // updates every object under the id, not just Received ones; it does
                            // not assign controllerObject.Type directly; it collects every value
                            // word rather than one; and it marks each object Received with
                            // Requested cleared.
                            case "SSN":
                            {
                                //<SSN 1006 TestFOH 521>
                                _isFuncUpdate = true;
                                if (Objects != null)
                                {
                                    int secondSpaceIndex = messageValue.IndexOf(' ', firstSpaceIndex + 1);
                                    if (secondSpaceIndex != -1)
                                    {
                                        if (messageValue.Substring(firstSpaceIndex + 1,
                                                secondSpaceIndex - (firstSpaceIndex + 1))
                                            .TryParseInvariantInt(out int num))
                                        {
                                            funcShortId = num;
                                            Objects.Data.TryGetValue(num, out HashSet<ControllerObject> hashSetSchedule);
                                            if (hashSetSchedule == null)
                                            {
                                                return;
                                            }

                                            // ElementAt walks the HashSet from the start on every
                                            // pass. Objects are visited in whatever order the set
                                            // yields.
                                            for (int i = 0; i < hashSetSchedule.Count; i++)
                                            {
                                                ControllerObject controllerObject = hashSetSchedule.ElementAt(i);
                                                string name1 = controllerObject.Name;
                                                ControllerObjectType type1 = controllerObject.Type;
                                                bool isEnabled1 = controllerObject.Enabled;
                                                int state1 = controllerObject.State;
                                                int startIndex = secondSpaceIndex;
                                                int przedzialDo = secondSpaceIndex;
                                                secondSpaceIndex = messageValue.IndexOf(' ', secondSpaceIndex + 1);
                                                if (secondSpaceIndex != -1)
                                                {
                                                    name1 = messageValue.Substring(przedzialDo + 1,
                                                        secondSpaceIndex - (przedzialDo + 1));
                                                    funcName = name1;
                                                    przedzialDo = secondSpaceIndex;
                                                    secondSpaceIndex = messageValue.IndexOf(' ', secondSpaceIndex + 1);
                                                    if (secondSpaceIndex != -1)
                                                    {
                                                        if (messageValue.Substring(przedzialDo + 1,
                                                                secondSpaceIndex - (przedzialDo + 1))
                                                            .TryParseInvariantInt(out num))
                                                        {
                                                            type1 = (ControllerObjectType)num;
                                                            funcType = type1;
                                                        }

                                                        przedzialDo = secondSpaceIndex;
                                                        secondSpaceIndex = messageValue.IndexOf(' ', secondSpaceIndex + 1);
                                                        if (secondSpaceIndex != -1)
                                                        {
                                                            if (messageValue.Substring(przedzialDo + 1,
                                                                    secondSpaceIndex - (przedzialDo + 1))
                                                                .TryParseInvariantInt(out num))
                                                            {
                                                                isEnabled1 = num != 0;
                                                            }

                                                            przedzialDo = secondSpaceIndex;
                                                            secondSpaceIndex = messageValue.IndexOf(' ', secondSpaceIndex + 1);
                                                            if (secondSpaceIndex != -1)
                                                            {
                                                                if (messageValue.Substring(przedzialDo + 1,
                                                                        secondSpaceIndex - (przedzialDo + 1))
                                                                    .TryParseInvariantInt(out num))
                                                                {
                                                                    state1 = num;
                                                                }

                                                                // Values passed to Set. The list stays empty when
                                                                // only blanks follow the state.
                                                                List<object> data2 = new List<object>();
                                                                if (type1 == ControllerObjectType.Timer &&
                                                                    secondSpaceIndex + 2 < messageValue.Length &&
                                                                    messageValue[secondSpaceIndex + 1] == '7' &&
                                                                    messageValue[secondSpaceIndex + 2] == ' ')
                                                                {
                                                                    data2.Add(7);
                                                                    data2.AddRange(
                                                                        messageValue.Substring(secondSpaceIndex + 3)
                                                                            .Split(' ')
                                                                            .Where(s => !string.IsNullOrWhiteSpace(s))
                                                                            .Select(s =>
                                                                            {
                                                                                if (int.TryParse(s,
                                                                                        NumberStyles.AllowHexSpecifier,
                                                                                        CultureInfo.InvariantCulture,
                                                                                        out int val))
                                                                                {
                                                                                    return (object)val;
                                                                                }

                                                                                return null;
                                                                            })
                                                                    );
                                                                }
                                                                else if (type1 == ControllerObjectType.Timer &&
                                                                         secondSpaceIndex + 2 < messageValue.Length &&
                                                                         messageValue[secondSpaceIndex + 1] == '6' &&
                                                                         messageValue[secondSpaceIndex + 2] == ' ')
                                                                {
                                                                    string[] table = messageValue.Split('"');
                                                                    for (int iTable = 0; iTable < table.Count(); iTable++)
                                                                    {
                                                                        if (iTable % 2 == 1)
                                                                        {
                                                                            table[iTable] = table[iTable].Replace(' ', '~');
                                                                        }
                                                                    }

                                                                    string connect = string.Join("\"", table);
                                                                    string[] split = connect.Substring(secondSpaceIndex + 3).Split(' ');
                                                                    for (int iSplit = 0; iSplit < 10; iSplit++)
                                                                    {
                                                                        data2.Add(string.Join(" ", split.Skip(iSplit * 9).Take(9).ToArray()));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Text values are all words after the sixth, as in
                                                                    // RSN, and they skip the word-by-word scan below.
                                                                    if (type1 == ControllerObjectType.Text)
                                                                    {
                                                                        var tempString = messageValue.Split(' ').Skip(6).ToArray();
                                                                        object[] data = TryParseIt(tempString);

                                                                        // & binds tighter than |, so this computes the
                                                                        // current flags without Requested, then adds
                                                                        // Received.
                                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                            controllerObject.DataState &
                                                                            ~ControllerObjectDataState.Requested |
                                                                            ControllerObjectDataState.Received, data);
                                                                        goto NextSsnObject;
                                                                    }

                                                                    // Scans every remaining word and appends one value
                                                                    // per word in order: numbers as int or double,
                                                                    // quoted text as a string, anything else as null.
                                                                    // For example, the values 5 2.5 "x y" abc give 5,
                                                                    // 2.5, x y, null.
                                                                    secondSpaceIndex++;
                                                                    for (; secondSpaceIndex < messageValue.Length; secondSpaceIndex++)
                                                                    {
                                                                        char c = messageValue[secondSpaceIndex];
                                                                        if (!char.IsWhiteSpace(c))
                                                                        {
                                                                            switch (c)
                                                                            {
                                                                                case '-':
                                                                                case '9':
                                                                                case '8':
                                                                                case '7':
                                                                                case '6':
                                                                                case '5':
                                                                                case '4':
                                                                                case '3':
                                                                                case '2':
                                                                                case '1':
                                                                                case '0':

                                                                                    bool isDouble1 = false;
                                                                                    przedzialDo = secondSpaceIndex++;
                                                                                    for (;
                                                                                        secondSpaceIndex < messageValue.Length &&
                                                                                        !char.IsWhiteSpace(messageValue[secondSpaceIndex]);
                                                                                        secondSpaceIndex++)
                                                                                    {
                                                                                        if (messageValue[secondSpaceIndex] == '.')
                                                                                        {
                                                                                            isDouble1 = true;
                                                                                        }
                                                                                    }

                                                                                    string s = messageValue.Substring(przedzialDo,
                                                                                        secondSpaceIndex - przedzialDo);
                                                                                    if (isDouble1)
                                                                                    {
                                                                                        if (s.TryParseInvariantDouble(out double valued))
                                                                                        {
                                                                                            data2.Add(valued);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            data2.Add(null);
                                                                                        }
                                                                                    }
                                                                                    else if (s.TryParseInvariantInt(out przedzialDo))
                                                                                    {
                                                                                        data2.Add(przedzialDo);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        data2.Add(null);
                                                                                    }

                                                                                    // continue resumes the outer scan. Its increment
                                                                                    // steps over the whitespace or closing quote that
                                                                                    // ended the word.
                                                                                    continue;

                                                                                case '"':
                                                                                    List<char> array2 = new List<char>();
                                                                                    secondSpaceIndex++;
                                                                                    for (; secondSpaceIndex < messageValue.Length; secondSpaceIndex++)
                                                                                    {
                                                                                        char c2 = messageValue[secondSpaceIndex];
                                                                                        if (c2 == '"')
                                                                                        {
                                                                                            if (secondSpaceIndex + 1 >= messageValue.Length ||
                                                                                                messageValue[secondSpaceIndex + 1] == ' ')
                                                                                            {
                                                                                                break;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                array2.Add('"');
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            array2.Add(c2);
                                                                                        }
                                                                                    }

                                                                                    data2.Add(new string(array2.ToArray()));

                                                                                    continue;
                                                                            }

                                                                            // Reached for any other first character. The word is
                                                                            // skipped and null is appended for it.
                                                                            secondSpaceIndex++;
                                                                            for (;
                                                                                secondSpaceIndex < messageValue.Length &&
                                                                                !char.IsWhiteSpace(messageValue[secondSpaceIndex]);
                                                                                secondSpaceIndex++)
                                                                            {
                                                                            }

                                                                            data2.Add(null);
                                                                        }
                                                                    }
                                                                }


                                                                controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                    controllerObject.DataState &
                                                                    ~ControllerObjectDataState.Requested |
                                                                    ControllerObjectDataState.Received,
                                                                    data2.ToArray());
                                                            }
                                                            else
                                                            {
                                                                // With no values after the state, or the state field
                                                                // missing, the object is still marked Received, just
                                                                // without values.
                                                                if (messageValue.Substring(przedzialDo + 1).TryParseInvariantInt(out num))
                                                                {
                                                                    state1 = num;
                                                                }
                                                                controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                    controllerObject.DataState &
                                                                    ~ControllerObjectDataState.Requested |
                                                                    ControllerObjectDataState.Received);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The enabled word is the last one, so neither
                                                            // enabled nor state is parsed. The object is still
                                                            // marked Received.
                                                            controllerObject.Set(name1, type1, isEnabled1, state1,
                                                                controllerObject.DataState &
                                                                ~ControllerObjectDataState.Requested |
                                                                ControllerObjectDataState.Received);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The type word is the last one, so only the name
                                                        // came from the message. The object is still marked
                                                        // Received.
                                                        controllerObject.Set(name1, type1, isEnabled1, state1,
                                                            controllerObject.DataState &
                                                            ~ControllerObjectDataState.Requested |
                                                            ControllerObjectDataState.Received);
                                                    }
                                                }
                                                else
                                                {
                                                    // Only the name word remains and it is not read,
                                                    // because no space ends it. The object is still
                                                    // marked Received with its stored fields.
                                                    controllerObject.Set(name1, type1, isEnabled1, state1,
                                                        controllerObject.DataState &
                                                        ~ControllerObjectDataState.Requested |
                                                        ControllerObjectDataState.Received);
                                                }

                                            NextSsnObject:
                                                secondSpaceIndex = startIndex;
                                            }
                                        }
                                    }
                                }

                                break;
                            }
                            // The rest of the text after "PONG " is parsed as a guid. Latency is
                            // reported only when that guid equals the latest PingGuid. Text that
                            // is not a guid, or a guid from an older ping, is ignored.
                            case "PONG":
                            {
                                string strGuid = message.Value.Substring("PONG ".Length);
                                if (Guid.TryParse(strGuid, out var guid))
                                {
                                    if (guid == PingGuid)
                                    {
                                        PongGuidTime = DateTime.UtcNow;
                                        PingReply?.Invoke(PongGuidTime - PingGuidTime);
                                        // A matching reply also raises FailedToSendMessage with
                                        // the reply text, a null operation id and isFailed left at
                                        // false.
                                        FailedToSendMessage?.Invoke(this, message.ToString(), null);
                                    }
                                }

                                break;
                            }
                            // These cases forward the whole message to the matching event. All
                            // case labels here are exact, case-sensitive matches.
                            case "ahc":
                            {
                                OnConnectionAnnouncement(message);
                                break;
                            }
                            case "SONOS":
                            {
                                OnDeviceDiscovery(message, DiscoveredDeviceType.Sonos);
                                break;
                            }
                            case "HUE":
                            {
                                OnDeviceDiscovery(message, DiscoveredDeviceType.HueGateway);
                                break;
                            }

                            // Hue responses arrive in numbered blocks. HueResponsePreProcessing
                            // assembles them into one message.
                            case "HueResponseBlock":
                            {
                                HueResponsePreProcessing(message);
                                break;
                            }
                            case "login-to":
                            case "login":
                            {
                                LoginResponseProcessing(message);
                                break;
                            }
                            // The operation word for this case includes the colon, so "err: text"
                            // matches but "err text" does not.
                            case "err:":
                            {
                                ErrorResponseProcessing(message);
                                break;
                            }
                            // Profile loading runs on a background task, so the reader goes on to
                            // the next frame without waiting for it. This path passes 5, while the
                            // restored_finished path passes 0.
                            case "new_profile":
                            {
                                //<new_profile Template_eksemplar 1>
                                AsyncHelper.RunBackgroundTask(
                                    async () => await ProjectData.Global.NewProfileAsync(message, 5),
                                    true);
                                break;
                            }
                            case "APP":
                            {
                                OnAppCommandsProcessing(message);
                                break;
                            }
                            case "sendlog":
                            case "SendLog":
                            {
                                OnSendlogProcessing(message);
                                break;
                            }

                            // For control commands, the second word is the id and everything after
                            // the second space is the parameter. For example, "ShowMessage 5 hello
                            // world" gives id 5 and parameter hello world, and "QuitApp 3" gives
                            // id 3 and an empty parameter.
                            case "UpdateProject":
                            case "UpdatePanelInfo":
                            case "UpdateZoneInfo":
                            case "QuitApp":
                            case "SendFatalLog":
                            case "DebugLog":
                            case "ShowMessage":
                            case "LogState":
                            case "WriteLogLine":
                            case "GetStatus":
                            case "UpdateSoftware":
                            {
                                string id = ExtractIdInCommand(messageValue, firstSpaceIndex);
                                string parameter = ExtractParameterInCommand(messageValue, messageValue.IndexOf(' ', firstSpaceIndex + 1));
                                if (operation.Equals("UpdateProject", StringComparison.OrdinalIgnoreCase))
                                {
                                    // UpdateProject empties LatestFuncUpdates before the command
                                    // event is raised.
                                    CleanClientAfterRehash();
                                }

                                OnCommandProcessing(message, operation, id, parameter);
                                break;
                            }

                        }

                        // Only RSN and SSN set _isFuncUpdate. An entry is added when the stored
                        // text is null or empty. It is replaced only when the new line differs
                        // from the stored one, so repeated identical lines change nothing. An id
                        // that did not parse is recorded under -1.
                        RecordLatestUpdate:

                        if (_isFuncUpdate && IsAllowLatestFuncUpdates)
                        {
                            LatestFuncUpdates.TryGetValue(funcShortId, out FuncStruc cos);
                            if (string.IsNullOrEmpty(cos.Value))
                            {
                                LatestFuncUpdates.TryAdd(funcShortId, new FuncStruc(funcType, funcName, message.Value));
                            }
                            else
                            {
                                if (!message.Value.Equals(cos.Value))
                                {
                                    LatestFuncUpdates.TryUpdate(funcShortId, new FuncStruc(funcType, funcName, message.Value), cos);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A message with no space is checked only for restored_finished. When
                        // found, the message is handed to NewProfileAsync with 0 on a background
                        // task.
                        if (message.Value.IndexOf("restored_finished", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            AsyncHelper.RunBackgroundTask(
                                () => ProjectData.Global.NewProfileAsync(message, 0).ConfigureAwait(false),
                                true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the word after the space at fromPosition, up to the next space or the end of the
        /// text. For "QuitApp 3" with fromPosition 7, it returns 3.
        /// </summary>
        private string ExtractIdInCommand(string value, int fromPosition)
        {
            int nextSpace = -1;
            if ((nextSpace = value.IndexOf(' ', fromPosition + 1)) != -1)
            {
                return value.Substring(fromPosition + 1, nextSpace - (fromPosition + 1));
            }
            return value.Substring(fromPosition + 1);
        }
        /// <summary>
        /// fromPosition is the position of the second space, or -1 when there is none. A value of
        /// -1 gives an empty parameter; otherwise the result is everything after that space, inner
        /// spaces included.
        /// </summary>
        private string ExtractParameterInCommand(string value, int fromPosition)
        {
            if (fromPosition == -1)
            {
                return string.Empty;
            }

            return value.Substring(fromPosition + 1);
        }

        /// <summary>
        /// The public Processing methods below only raise the matching event. ParseMessageAsync
        /// calls them, and because they are public, other code can call them with its own messages.
        /// </summary>
        public void ServerDiscoveredProcessing(ControllerMessage message)
        {
            OnServerDiscovered(message);
        }

        public void LoginResponseProcessing(ControllerMessage message)
        {
            OnLoginResponseAnnouncement(message);
        }

        public void ErrorResponseProcessing(ControllerMessage message)
        {
            OnErrorResponseAnnouncement(message);
        }

        public void OnAppCommandsProcessing(ControllerMessage message)
        {
            OnAppCommandsAnnouncement(message);
        }
        /// <summary>
        /// Maps the command word to a CommandType using exact, case-sensitive matches. An unknown
        /// word leaves commandType null and raises nothing. SendFatalLog and LogState aimed at id *
        /// are dropped. DebugLog without a parameter replies with an echoall notice instead of
        /// raising the event.
        /// </summary>
        public void OnCommandProcessing(ControllerMessage message,string operation, string id, string inCommandParameter)
        {
            CommandType? commandType = null;

            switch (operation)
            {
                case "UpdateProject":
                    commandType = CommandType.UpdateProject;
                    break;
                case "UpdatePanelInfo":
                    commandType = CommandType.UpdatePanelInfo;
                    break;
                case "UpdateZoneInfo":
                    commandType = CommandType.UpdateZoneInfo;
                    break;
                case "QuitApp":
                    commandType = CommandType.QuitApp;
                    break;
                case "SendFatalLog":
                    if (id.Equals("*", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    commandType = CommandType.SendFatalLog;
                    break;
                case "DebugLog":
                    if (string.IsNullOrEmpty(inCommandParameter))
                    {
                        WriteMessage("echoall \"DebugLog could not be completed as it missing value\"");
                        return;
                    }
                    commandType = CommandType.DebugLog;
                    break;
                case "ShowMessage":
                    commandType = CommandType.ShowMessage;
                    break;
                case "LogState":
                    if (id.Equals("*", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    commandType = CommandType.LogState;
                    break;
                case "WriteLogLine":
                    commandType = CommandType.WriteLogLine;
                    break;
                case "GetStatus":
                    commandType = CommandType.GetStatus;
                    break;
                case "UpdateSoftware":
                    commandType = CommandType.UpdateSoftware;
                    break;
            }

            if (commandType.HasValue)
            {
                OnCommandReceived(message, commandType.Value, id, inCommandParameter);
            }
            
        }

        public void OnSendlogProcessing(ControllerMessage message)
        {
            OnSendlog(message);
        }

        /// <summary>
        /// A 0000 block restarts the buffer, a 9999 block publishes it, and any other
        /// HueResponseBlock text is appended. The tests look for the marker anywhere, but the code
        /// always cuts the first 22 characters, which is the length of "HueResponseBlock 0000 ".
        /// For example, "HueResponseBlock 0001 abc" appends abc. Blocks that arrive before any 0000
        /// block are dropped because HueResponse is still null.
        /// </summary>
        public void HueResponsePreProcessing(ControllerMessage message)
        {
            int magicLength = "HueResponseBlock 0000 ".Length;
            if (message.Value.IndexOf("HueResponseBlock 0000 ", StringComparison.OrdinalIgnoreCase) !=
                -1)
            {
                if (HueResponse == null)
                {
                    HueResponse = new StringBuilder();
                }

                HueResponse.Clear();
                HueResponse.Append(message.Value.Substring(magicLength, message.Value.Length - magicLength));
            }
            else if (message.Value.IndexOf("HueResponseBlock 9999", StringComparison.OrdinalIgnoreCase) != -1)
            {
                // Six two-character sequences are replaced by single letters. The result is then
                // published as a new Command message that begins with "HueResponse ". The buffer
                // is not cleared here, so another 9999 block publishes the same text again.
                HueResponse?.Replace("Ã¸", "ø");
                HueResponse?.Replace("Ã˜", "Ø");
                HueResponse?.Replace("Ã…", "Å");
                HueResponse?.Replace("Ã¥", "å");
                HueResponse?.Replace("Ã†", "Æ");
                HueResponse?.Replace("Ã¦", "æ");
                OnHueResponseAnnouncement(new ControllerMessage((byte)ControllerMessage.ControllerMessageType.Command,
                    "HueResponse " + HueResponse?.ToString(), string.Empty));
            }
            else if (message.Value.IndexOf("HueResponseBlock ", StringComparison.OrdinalIgnoreCase) != -1)
            {
                HueResponse?.Append(message.Value.Substring(magicLength, message.Value.Length - magicLength));
            }
        }

        /// <summary>
        /// Virtual so a derived client can change the ping text. The reply is matched by PingGuid
        /// in the PONG case or in PingUpdate.
        /// </summary>
        protected virtual string GetPingMessage()
        {
            return "echo PONG " + PingGuid;
        }

        /// <summary>
        /// Change(-1, -1) disarms the timer without disposing it, so StartPinging can arm it again
        /// later.
        /// </summary>
        protected virtual void StopPinging()
        {
            _pingTimer?.Change(-1, -1);
        }

        protected virtual void StartPinging()
        {
            // The timer is created without a schedule, and Change below arms it: the first ping
            // goes out one PingPeriod after arming, then one every period. Each tick sets a new
            // PingGuid and send time before queuing the ping, so a reply to an earlier ping no
            // longer matches.
            if (_pingTimer == null)
            {
                _pingTimer = new Timer(state =>
                {
                    PingGuid = Guid.NewGuid();
                    PingGuidTime = DateTime.UtcNow;
                    WriteMessage(GetPingMessage());
                }
                );
            }

            _pingTimer.Change(PingPeriod, PingPeriod);
        }

        /// <summary>
        /// One queued part plus the operation id that was current when it was created. The oid
        /// header sent later therefore names the caller's operation, not the send loop's.
        /// </summary>
        private class MessageTask
        {
            public readonly string Message;
            public readonly string OperationId;

            public MessageTask(string message)
            {
                Message = message;
                OperationId = Veltelio.Util.OperationContext.OperationContext.OperationId;
            }
        }

        /// <summary>
        /// Reads one frame byte by byte. Bytes are dropped until one in StartReadBytes appears.
        /// During that skip phase, a marker equal to Normal only ends the skipping and leaves
        /// collection on the header. Any other marker switches collection to the body and sets the
        /// type. A later marker changes only the type and keeps the body collected so far. The Echo
        /// byte ends the frame, and both parts are decoded with the given encoding.
        /// </summary>
        private static async Task<ControllerMessage> ReadMessageAsync(SingleByteReader reader, Encoding encoding)
        {
            SingleByteBuilder header = new SingleByteBuilder();
            SingleByteBuilder message = new SingleByteBuilder();
            byte messageType = (byte)ControllerMessage.ControllerMessageType.Normal;
            var current = header;
            bool skipToMessageBegin = true;
            while (true)
            {
                var b = await reader.Read();
                if (skipToMessageBegin && !StartReadBytes.Contains(b))
                {
                    continue;
                }

                if (skipToMessageBegin &&
                    b == (byte)ControllerMessage.ControllerMessageType.Normal)
                {
                    skipToMessageBegin = false;
                    continue;
                }

                if (StartReadBytes.Contains(b))
                {
                    current = message;
                    messageType = b;
                    skipToMessageBegin = false;
                    continue;
                }

                // The Echo byte is the only exit. Until it arrives, the method keeps awaiting
                // reader.Read, and any exception from that call propagates to the caller.
                if (b == (byte)ControllerMessage.ControllerMessageType.Echo) // 2
                {
                    return new ControllerMessage(messageType,
                        encoding.GetString(message.ToArray()),
                        encoding.GetString(header.ToArray()));
                }

                current.AddByte(b);
            }
        }

        /// <summary>
        /// Queues each string in order through WriteMessage. Each string is split on its own, so
        /// one long string never borrows length from another.
        /// </summary>
        public void WriteMessages(IEnumerable<string> messages)
        {
            foreach (var message in messages)
            {
                WriteMessage(message);
            }
        }

        /// <summary>
        /// Splits the text, queues the parts, makes sure a send loop exists and pokes it, then
        /// returns without waiting for the send. The loop lambda captures isAllowEchoWhenNoError
        /// from the call that installed it, so later calls' flags do not change what that loop
        /// reports.
        /// </summary>
        public void WriteMessage(string message, bool isAllowEchoWhenNoError = true)
        {
            var parts = GetMessageTaskParts(message);

            // All parts of one message are enqueued under a single lock, so the parts of two
            // concurrent messages do not interleave.
            lock (_messageQueue)
            {
                foreach (var part in parts)
                {
                    _messageQueue.Enqueue(part);
                }
            }

            if (!_sendMessages.HasTask)
            {
                Func<MessageTask> peekMessage = () =>
                {
                    lock (_messageQueue)
                    {
                        return _messageQueue.Count != 0 ? _messageQueue.Peek() : null;
                    }
                };

                _sendMessages.SetTask(async () =>
                {
                    // Peeks rather than dequeues, so a part stays queued until it is written. When
                    // the state is not Connected, the loop reports the head part as failed and
                    // returns, leaving it and every later part queued.
                    for (var nextMessage = peekMessage(); nextMessage != null; nextMessage = peekMessage())
                    {
                        if (ConnectionState != ControllerClientConnectionState.Connected)
                        {
                            FailedToSendMessage?.Invoke(this, nextMessage.Message, nextMessage.OperationId, true);
                            return;
                        }

                        try
                        {
                            // hasLock is false, so the write takes _streamSemaphore itself and
                            // waits while Start is reconnecting.
                            await WriteMessageToServer(nextMessage, false);

                            // Dequeue runs only after a successful write. FlushQueueOnReconnect
                            // may have emptied the queue in the meantime, hence the Count check.
                            lock (_messageQueue)
                            {
                                if (_messageQueue.Count != 0)
                                {
                                    _messageQueue.Dequeue();
                                }
                            }

                            // Passing isFailed as false reports a completed send. Subscribers tell
                            // success from failure only by that flag.
                            if (isAllowEchoWhenNoError)
                            {
                                FailedToSendMessage?.Invoke(this, nextMessage.Message, nextMessage.OperationId, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A write failure closes the socket with the default 5-second
                            // reconnect delay and reports the part as failed. After a 1-second
                            // pause the same part is at the head again. It is sent only if the
                            // state is Connected by then; otherwise the loop reports it again and
                            // ends.
                            await OnConnectionProblem(null, ex);
                            FailedToSendMessage?.Invoke(this, nextMessage.Message ,nextMessage.OperationId, true);
                            await Task.Delay(TimeSpan.FromSeconds(1));
                        }
                    }
                });
            }

            _sendMessages.Poke();
        }

        /// <summary>
        /// Cuts the text into runs of 3700 characters. A single run is queued unchanged. When there
        /// are several runs, each one gets the prefix "Messagepart i/total &lt;guid&gt; ", with one
        /// guid shared by all of them. For example, 8000 characters give runs of 3700, 3700 and
        /// 600, sent as Messagepart 1/3, 2/3 and 3/3. Empty text yields no parts, so nothing is
        /// queued.
        /// </summary>
        private static IEnumerable<MessageTask> GetMessageTaskParts(string message)
        {
            List<String> parts = new List<string>();
            string s = "";
            int count = 0;
            for (int i = 0; i < message.Length; i++)
            {
                var t = message[i];
                if (count < MaxMessageLength)
                {
                    s += t;
                    count++;
                }
                else
                {
                    parts.Add(s);
                    s = t.ToString();
                    count = 1;
                }
            }

            if (count > 0)
            {
                parts.Add(s);
            }

            if (parts.Count == 1)
            {
                return parts.Select(x => new MessageTask(x)).ToList();
            }

            var messagePartTasks = new List<MessageTask>();
            var total = parts.Count;
            var messageId = Guid.NewGuid().ToString() ;

            for (int i = 0; i < total; i++)
            {
                messagePartTasks.Add(new MessageTask($"Messagepart {i + 1}/{total} {messageId} {parts[i]}"));
            }

            return messagePartTasks;
        }

        /// <summary>
        /// isFailed defaults to false. The send loop passes true for a part that was not written
        /// and false after a written one.
        /// </summary>
        public delegate void FailedToSendMessageHandler(object sender, string message, string operationId , bool isFailed = false);

        public event FailedToSendMessageHandler FailedToSendMessage;

        /// <summary>
        /// Builds one frame (an optional Normal-typed oid header, the Command byte, the encoded
        /// text, the Echo byte) and writes and flushes it in a single call. hasLock true means the
        /// caller already holds _streamSemaphore, as Start does when sending the handshake. Errors
        /// are logged and rethrown, so the send loop can start a reconnect.
        /// </summary>
        private async Task WriteMessageToServer(MessageTask task ,bool hasLock)
        {
            ByteBuilder stream = new ByteBuilder();
            if (SendHeaders)
            {
                stream.AddByte(Convert.ToByte(ControllerMessage.ControllerMessageType.Normal));
                stream.AddReference(Encoding.GetBytes("oid " + task.OperationId));
            }

            stream.AddByte(Convert.ToByte(ControllerMessage.ControllerMessageType.Command));
            stream.AddReference(Encoding.GetBytes(task.Message));
            stream.AddByte(Convert.ToByte(ControllerMessage.ControllerMessageType.Echo));

            if (!hasLock)
            {
                await _streamSemaphore.WaitAsync();
            }

            try
            {
                // A stream that cannot be written is treated as a failure, the same as any write
                // error.
                if (_stream.CanWrite)
                {
                    await _stream.WriteAsync(stream.ToArray(), 0, stream.Length).ConfigureAwait(false);

                    await _stream.FlushAsync();
                }
                else
                {
                    throw new IOException("Cannot write to stream");
                }

            }
            catch (Exception e)
            {
                ControllerLogger?.LogError(e.ToString());
                throw;
            }
            finally
            {
                if (!hasLock)
                {
                    _streamSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Ports Start cycles through. _portIndex is the next slot and goes back to 0 once it
        /// reaches the array length.
        /// </summary>
        private readonly int[] _port;
        private int _portIndex;
        private readonly bool _useTls;
        private IMessageParser _messageParser;

        private TcpClient _tcpClient;
        /// <summary>
        /// Starts as the socket's own stream and is replaced by the SslStream when TLS is used.
        /// Writers always use the current value, while each reader keeps the stream it captured at
        /// Connected.
        /// </summary>
        private Stream _stream;


        /// <summary>
        /// One-shot delay set by OnConnectionProblem and cleared by the next reconnect pass in
        /// Start.
        /// </summary>
        private TimeSpan? _customReconnectDelay = null;


        /// <summary>
        /// Controls Start's loop. It is volatile because Disconnect clears it from another thread
        /// while the loop reads it.
        /// </summary>
        private volatile bool _shouldBeConnected;


        protected Encoding Encoding;

        /// <summary>
        /// Replaced by each reader loop that starts at Connected.
        /// </summary>
        private SingleByteReader _reader;

        /// <summary>
        /// Clears LatestFuncUpdates, which also happens whenever an UpdateProject command is
        /// parsed.
        /// </summary>
        public void CleanClientAfterRehash()
        {
            LatestFuncUpdates?.Clear();
        }

        /// <summary>
        /// Reacts to this client's own transitions. Disconnected stops the ping timer. Connected
        /// starts the timer and launches a reader loop. Connecting and Reconnecting change nothing
        /// here, so a reconnect that does not pass through Disconnected leaves the timer running
        /// and pings keep being queued.
        /// </summary>
        private void OnStateChanged(object sender, ControllerClientConnectionState from,
            ControllerClientConnectionState to, Exception e)
        {
            switch (to)
            {
                case ControllerClientConnectionState.Disconnected:
                    StopPinging();
                    break;
                case ControllerClientConnectionState.Connected:
                    StartPinging();

                    // The stream is captured now, after any TLS wrap. This reader keeps using it
                    // even if a reconnect later replaces _stream, and ends when a read
                    // throws.
                    var stream = _stream;
                    AsyncHelper.RunBackgroundTask(async () =>
                    {
                        try
                        {
                            _reader = new SingleByteReader(stream);
                            // Frames are handled one at a time: the next frame is read only after
                            // the handling of the current one has finished.
                            while (stream != null && stream.CanRead)
                            {
                                try
                                {
                                    var message = await ReadMessageAsync(_reader, Encoding);

                                    // Makes the frame header's operation id current for the whole
                                    // time the message is being handled.
                                    using (new DisposableOperationId(message.Header.OperationId))
                                    {
                                        try
                                        {
                                            OnDebugMessageFromClient(message, ClientHash);

                                            // An external parser replaces ParseMessageAsync
                                            // entirely. It receives this client, the message, an
                                            // empty string and -2.
                                            if (_messageParser != null)
                                            {
                                                await _messageParser.ParseMessageAsync(this, message,
                                                    string.Empty, -2);
                                            }
                                            else
                                            {
                                                await ParseMessageAsync(message);
                                            }
                                        }
                                        catch (Exception handlerException)
                                        {
                                            ControllerLogger?.LogError("ControllerClient ParseMessageAsync -------- " +
                                                                       handlerException.Message);
                                        }
                                    }
                                }
                                catch (IOException ioe)
                                {
                                    // A read error ends this reader. A new one starts only with the
                                    // next Connected.
                                    ControllerLogger?.LogDebug("ControllerClient ReadMessageAsync -------- " +
                                                               ioe.Message);
                                    return;
                                }
                                catch (Exception inner)
                                {
                                    ControllerLogger?.LogDebug(
                                        "ControllerClient ReadMessageAsync [IMPORTANT] -------- " + inner.Message);
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ControllerLogger?.LogError("ControllerClient ReadMessageAsync2 -------- " + ex.Message);
                        }
                    }, false);

                    break;
            }
        }

        /// <summary>
        /// Object store used by RSN, SSN and the object requests. While it is null, those steps do
        /// nothing. Its getter is protected.
        /// </summary>
        public ControllerObjectsRepository Objects { protected get; set; }

        /// <summary>
        /// Does nothing while the client is Connected. Otherwise it queues one "d_obj &lt;id&gt;"
        /// line per key and marks every object Requested. The lines stay queued while the client is
        /// not Connected, and they are dropped if FlushQueueOnReconnect is set when the next
        /// connection is made.
        /// </summary>
        public void RequestObjectsUpdates()
        {
            if (Objects != null && ConnectionState != ControllerClientConnectionState.Connected)
            {
                WriteMessages(Objects.Data
                    .Select(o => "d_obj " + o.Key.ToInvariantString())
                    .ToList());

                for (var index = 0; index < Objects.Data.Count; index++)
                {
                    var pair = Objects.Data.ElementAt(index);
                    foreach (var controllerObject in pair.Value)
                    {
                        controllerObject.Set(controllerObject.Name, controllerObject.Type, controllerObject.Enabled,
                            controllerObject.State,
                            controllerObject.DataState | ControllerObjectDataState.Requested);
                    }
                }
            }
        }

        public bool IsObjectsExist => Objects != null;

        /// <summary>
        /// Requires Objects to be set, which IsObjectsExist reports. Returns null when the key is
        /// not present.
        /// </summary>
        public HashSet<ControllerObject> TryToGetObjects(int key)
        {
            Objects.Data.TryGetValue(key, out var objects);
            return objects;
        }

        /// <summary>
        /// Applies the same latency check as the PONG case, but takes the guid text directly and
        /// raises only PingReply.
        /// </summary>
        public void PingUpdate(string strGuid)
        {
            if (Guid.TryParse(strGuid, out var guid))
            {
                if (guid == PingGuid)
                {
                    PongGuidTime = DateTime.UtcNow;
                    PingReply?.Invoke(PongGuidTime - PingGuidTime);
                }
            }
        }

        /// <summary>
        /// Affects frames built after this call, and the next frame the reader decodes, because
        /// both read the Encoding field once per frame.
        /// </summary>
        public void SetEncoding(Encoding encoding)
        {
            Encoding = encoding;
        }

        /// <summary>
        /// True only when the previous state was Initial or Connected. A disconnect from Connecting
        /// or Reconnecting is therefore not reported.
        /// </summary>
        public static bool ShouldReportDisconnect(ControllerClientConnectionState oldState)
        {
            return oldState == ControllerClientConnectionState.Initial ||
                   oldState == ControllerClientConnectionState.Connected;
        }


        /// <summary>
        /// Runs the connect loop on a background task until Disconnect clears _shouldBeConnected.
        /// Once a second it checks the socket. When the socket is down, it waits out any one-shot
        /// delay, connects under _streamSemaphore, consumes one incoming frame, sets up TLS, sends
        /// the handshake, announces Connected and pokes the send loop. A failed attempt reports
        /// Reconnecting with the exception and retries after ReconnectDelay. When the loop ends, it
        /// announces Disconnected and closes everything under the semaphore.
        /// </summary>
        protected virtual void Start()
        {
            _shouldBeConnected = true;

            // Closes the socket and stream and ignores any errors. It is used before a reconnect,
            // after a failed attempt and at shutdown, and in every case the caller holds
            // _streamSemaphore.
            Action cleanup = () =>
            {
                NoExceptions.Run(() => _tcpClient?.Close());
                NoExceptions.Run(() => _stream?.Close());
                NoExceptions.Run(() => _stream?.Dispose());
            };

            AsyncHelper.RunBackgroundTask(async () =>
            {
                while (_shouldBeConnected)
                {
                    using (new DisposableOperationId())
                    {
                        if (_tcpClient == null || !_tcpClient.SafeIsConnected())
                        {
                            // The delay is read and cleared in the same pass, so it applies to one
                            // reconnect only. Zero or a negative value skips both the wait and the
                            // Reconnecting state.
                            var customReconnectDelay = _customReconnectDelay;
                            _customReconnectDelay = null;
                            if (customReconnectDelay is TimeSpan delay)
                            {
                                if (delay.TotalMilliseconds > 0)
                                {
                                    OnConnectionStateChanged(
                                        ControllerClientConnectionState.Reconnecting);
                                    await Task.Delay(delay);
                                }
                            }

                            OnConnectionStateChanged(ControllerClientConnectionState.Connecting);

                            // Held from here until Connected, so no frame is written to a
                            // half-built stream. Queued parts wait in WriteMessageToServer
                            // meanwhile.
                            await _streamSemaphore.WaitAsync();
                            try
                            {
                                try
                                {
                                    if (_tcpClient != null)
                                    {
                                        cleanup();
                                    }

                                    // Port choice with ports A and B: the first attempt uses A
                                    // (index 0, _portOk still true). After a failure, the next
                                    // attempt uses A again and moves the index to 1. The attempt
                                    // after that uses B and wraps the index back to 0. After a
                                    // success, the next reconnect starts from the current index:
                                    // the same port if the very first try connected, otherwise the
                                    // port after the one that connected.
                                    int[] ports = _port;
                                    int port;
                                    if (!_portOk)
                                    {
                                        var i = _portIndex++;
                                        port = ports[i];
                                    }
                                    else
                                    {
                                        port = ports[_portIndex];
                                    }

                                    if (_portIndex == _port.Count())
                                    {
                                        _portIndex = 0;
                                    }

                                    // Cleared before trying, so any exception below leaves the
                                    // next pass stepping through the ports.
                                    _portOk = false;
                                    // TryConnect waits up to 20000 ms and throws on a timeout or a
                                    // connect error. Either exception lands in the catch below.
                                    _tcpClient = TryConnect(Host, port, 20000);
                                    _stream = _tcpClient.GetStream();
                                    // Waits for one complete frame on the raw socket and discards
                                    // it. TLS setup and the handshake start only after that frame
                                    // has arrived.
                                    await ReadMessageAsync(new SingleByteReader(_stream), Encoding);


                                    if (_useTls)
                                    {
                                        // Certificate checking uses whatever process-wide
                                        // ServicePointManager callback is set. When that callback
                                        // is null, SslStream applies its default validation
                                        // against Host.
                                        var sslStream = new SslStream(_stream, false,
                                            ServicePointManager.ServerCertificateValidationCallback);
                                        _stream = sslStream;
                                        await sslStream.AuthenticateAsClientAsync(Host);
                                    }

                                    if (Handshake != null)
                                    {
                                        // hasLock is true because this pass already holds
                                        // _streamSemaphore. The handshake therefore goes straight
                                        // to the stream, ahead of any queued parts.
                                        await WriteMessageToServer(new MessageTask(Handshake), true);
                                    }

                                    if (FlushQueueOnReconnect == true)
                                    {
                                        lock (_messageQueue)
                                        {
                                            _messageQueue.Clear();
                                        }
                                    }

                                    // Announcing Connected makes OnStateChanged start pinging and
                                    // start a reader on the current _stream, which is the TLS
                                    // stream when TLS is used.
                                    OnConnectionStateChanged(ControllerClientConnectionState.Connected);

                                    // Restarts the sending of parts that were queued while
                                    // offline.
                                    if (_sendMessages.HasTask == true)
                                    {
                                        _sendMessages.Poke();
                                    }

                                    _portOk = true;
                                }
                                catch (Exception e)
                                {
                                    OnConnectionStateChanged(ControllerClientConnectionState.Reconnecting, e);
                                    await Task.Delay(ReconnectDelay);

                                    cleanup();
                                    // continue skips the one-second pause at the bottom of the
                                    // loop. The finally block still releases the semaphore.
                                    continue;
                                }
                            }
                            finally
                            {
                                _streamSemaphore.Release();
                            }
                        }
                    }

                    // Polling interval for noticing a dropped socket while connected.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }

                // The loop exits only after Disconnect. Disconnected is raised before the final
                // cleanup, so OnStateChanged stops pinging first.
                OnConnectionStateChanged(ControllerClientConnectionState.Disconnected);

                await _streamSemaphore.WaitAsync();
                try
                {
                    cleanup();
                }
                finally
                {
                    _streamSemaphore.Release();
                }
            }, false);
        }

        /// <summary>
        /// Connects with a timeout in milliseconds by waiting on this call's ConnectAttempt, which
        /// OnTcpConnected signals. The outcome is passed back through the same attempt.
        /// </summary>
        public static TcpClient TryConnect(string serverIp, int port, int timeoutMSec)
        {
            // The client travels to the callback inside the attempt. The callback therefore
            // finishes the connect on the same object that this call returns or closes.
            TcpClient client = new TcpClient();
            var attempt = new ConnectAttempt { Client = client };

            client.BeginConnect(serverIp, port,
                new AsyncCallback(OnTcpConnected), attempt);

            //wait for signal
            if (attempt.ThreadSynchObject.WaitOne(timeoutMSec, false))
            {
                //if connection is succesful
                if (attempt.IsSocketConnected)
                {
                    // The signal came and the socket connected, so the caller now owns the
                    // returned client.
                    return client;
                }
                else
                {
                    //if there was an exception
                    if (attempt.SocketException != null)
                        throw attempt.SocketException;
                    else//otherwise it's just a timeout
                        throw new TimeoutException("Socket TimeOut");
                }
            }
            else
            {
                //if execution gets here time expired and signal was not sent
                client.Close();
                // No signal arrived within timeoutMSec, so the client is closed here. The callback
                // still runs later on its own ConnectAttempt, and whatever it records there is
                // never read.
                throw new TimeoutException("Socket TimeOut");
            }
        }

        /// <summary>
        /// Runs when BeginConnect completes. The event is set in finally whatever happens, so a
        /// waiting TryConnect wakes on success, on an exception, and when the socket is already
        /// gone.
        /// </summary>
        private static void OnTcpConnected(IAsyncResult asyncresult)
        {
            var attempt = (ConnectAttempt)asyncresult.AsyncState;
            try
            {
                attempt.IsSocketConnected = false;

                TcpClient client = attempt.Client;

                // When the TcpClient has no underlying socket, EndConnect is not called and the
                // attempt stays unconnected with no exception. TryConnect then reports a timeout.
                if (client.Client != null)
                {
                    client.EndConnect(asyncresult);
                    attempt.IsSocketConnected = true;
                }
            }
            catch (Exception exc)
            {
                attempt.IsSocketConnected = false;
                attempt.SocketException = exc;
            }
            finally
            {
                attempt.ThreadSynchObject.Set();
            }
        }


        /// <summary>
        /// Forces a reconnect. It stores the delay (5 seconds when none is given) for Start's next
        /// pass, announces Disconnected, which stops pinging and makes the send loop stop, and
        /// closes the socket so Start's next check sees it down. Because it waits for
        /// _streamSemaphore, it cannot run in the middle of a write or a reconnect.
        /// </summary>
        public async Task OnConnectionProblem(TimeSpan? delayBeforeRetry, Exception e = null)
        {
            await _streamSemaphore.WaitAsync();
            try
            {
                var delay = delayBeforeRetry ?? TimeSpan.FromSeconds(5);
                _customReconnectDelay = delay;

                OnConnectionStateChanged(ControllerClientConnectionState.Disconnected, e);

                NoExceptions.Run(() => _tcpClient?.Close());
            }
            finally
            {
                _streamSemaphore.Release();
            }
        }

        /// <summary>
        /// Closes the socket and stream under the semaphore and leaves reconnecting to Start's
        /// loop, with no extra delay and no state change here. If Disconnect was called first, the
        /// loop exits instead of reconnecting. The method is async void, so callers cannot await
        /// it.
        /// </summary>
        public async void Reconnect()
        {
            await _streamSemaphore.WaitAsync();
            try
            {
                NoExceptions.Run(() => _tcpClient?.Close());
                NoExceptions.Run(() => _stream?.Close());
                NoExceptions.Run(() => _stream?.Dispose());
            }
            finally
            {
                _streamSemaphore.Release();
            }
        }

        /// <summary>
        /// Only clears the flag. Start's loop notices it at its next check, then announces
        /// Disconnected and closes the connection.
        /// </summary>
        public virtual void Disconnect()
        {
            _shouldBeConnected = false;
        }

        /// <summary>
        /// Stops the connect loop and pinging, and detaches OnStateChanged so that later
        /// transitions start no timer or reader. It then closes the socket and stream through
        /// Reconnect.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            StopPinging();
            ConnectionStateChanged -= OnStateChanged;
            Reconnect();
        }

        /// <summary>
        /// Only writes a log line. Closing the connection is left to Dispose.
        /// </summary>
        ~ControllerClient()
        {
            ControllerLogger?.LogInfo("ControllerClient Disposed - " + ClientHash);
        }
    }
}
