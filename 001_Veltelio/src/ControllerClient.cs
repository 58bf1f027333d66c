/*
 * Keeps a TCP connection to a server, optionally wrapped in TLS, and exchanges byte-delimited text
 * frames over it. Start runs a background loop that connects whenever the socket is missing or
 * reports it is not connected. Each connect picks a port, sends the optional Handshake, reads one
 * reply and then raises the Connected state. The OnStateChanged handler reacts to Connected by
 * starting the ping timers and a read loop that hands every incoming message to the optional
 * parser. WriteMessage splits text into parts and queues them; a drain routine on _sendMessages
 * writes them while the state is Connected. _streamSemaphore serializes connecting, writing and
 * teardown of the shared _tcpClient and _stream, and a missing pong or a failed write goes through
 * OnConnectionProblem, which closes the socket so the loop reconnects.
 */
using Newtonsoft.Json;
using Veltelio.Util;
using Veltelio.Util.OperationContext;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio
{
    public class ControllerClient : IDisposable
    {
        #region Fields

        /// <summary>
        /// Bytes that open a section of an incoming frame. A leading 7 opens the header, which
        /// WriteMessageToServer fills with "oid " and the operation id when SendHeaders is set. A 1
        /// opens the body; ReadMessageAsync also accepts 5 and 6 as body starts and records
        /// whichever start byte came last as the message type. Byte 2 closes a frame.
        /// </summary>
        public static byte[] StartReadBytes = { 1, 5, 6, 7 };

        /// <summary>
        /// Pause taken after a failed connect attempt, before the loop tries again; it is separate
        /// from _customReconnectDelay, which is waited before an attempt.
        /// </summary>
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// One TryConnect call's signal and outcome. Each call has its own, so clients connecting at
        /// once, or a late callback from a timed-out attempt, never read another's result.
        /// </summary>
        private class ConnectAttempt
        {
            public TcpClient Client;
            public Exception SocketException;
            public bool IsSocketConnected = false;
            /// <summary>
            /// Set by OnTcpConnected on success and on failure alike, so TryConnect's WaitOne
            /// returns early whenever the callback runs.
            /// </summary>
            public readonly ManualResetEvent ThreadSynchObject = new ManualResetEvent(false);
        }

        /// <summary>
        /// Candidate ports; Start picks one per attempt through _portIndex and advances the index
        /// only for an attempt that follows a failure.
        /// </summary>
        private readonly int[] _port;
        private int _portIndex;
        private readonly bool _useTls;
        /// <summary>
        /// Called once per connect attempt, so the certificate can change between attempts; a null
        /// delegate or a null result means TLS without a client certificate.
        /// </summary>
        private readonly Func<X509Certificate2> GetClientCertificate;

        /// <summary>
        /// Optional; when null, incoming messages still raise DebugMessageFromClient but are not
        /// parsed.
        /// </summary>
        private readonly IMessageParser _messageParser;

        /// <summary>
        /// Replaced on every connect attempt while _streamSemaphore is held.
        /// </summary>
        private TcpClient _tcpClient;
        /// <summary>
        /// Holds the SslStream when _useTls is set, otherwise the raw network stream.
        /// </summary>
        private Stream _stream;
        /// <summary>
        /// One-shot delay set by OnConnectionProblem and cleared by Start the next time it
        /// reconnects; null or zero means no wait.
        /// </summary>
        private TimeSpan? _customReconnectDelay;

        /// <summary>
        /// Written by Start and Disconnect and read by the background loop on another thread;
        /// volatile makes the loop see a change on its next check.
        /// </summary>
        private volatile bool _shouldBeConnected;

        /// <summary>
        /// Used both to encode outgoing frames and to decode incoming ones. The read loop reads
        /// this field for each message, so SetEncoding takes effect on the next frame in either
        /// direction.
        /// </summary>
        protected Encoding Encoding;
        /// <summary>
        /// Reader of the current read loop; each Connected state overwrites it with a reader on the
        /// new stream.
        /// </summary>
        private SingleByteReader _reader;
        /// <summary>
        /// Sends a ping every PingPeriod; it is created once and reused across connections.
        /// </summary>
        private Timer _pingTimer;
        /// <summary>
        /// One-shot timer that fires OnConnectionProblem unless a matching pong pushes it back; it
        /// is created once and reused.
        /// </summary>
        private Timer _pingTimeout;
        /// <summary>
        /// False from the moment an attempt begins until that attempt fully succeeds, so a failure
        /// makes the next attempt advance _portIndex.
        /// </summary>
        private bool _portOk = true;

        /// <summary>
        /// Taken by connecting, by each frame write, by OnConnectionProblem, by Reconnect and by
        /// the final cleanup, so no write touches a stream that is being replaced or closed.
        /// </summary>
        private readonly SemaphoreSlim _streamSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Pending message parts. Every access locks this queue, because WriteMessage, the drain
        /// routine and Start use it from different threads. A part stays at the head until its
        /// write succeeds.
        /// </summary>
        private readonly Queue<MessageTask> _messageQueue = new Queue<MessageTask>();
        private readonly DoubleAsyncTask _sendMessages = new DoubleAsyncTask();

        /// <summary>
        /// Identifies the latest ping; PingUpdate ignores a pong that carries an older id. Both
        /// times below are UTC.
        /// </summary>
        internal Guid PingGuid;
        internal DateTime PingGuidTime;
        internal DateTime PongGuidTime;

        // this relates to the Message Splitting into smaller Pieces
        private const int MaxMessageLength = 3700;

        /// <summary>
        /// Interval between pings. The pong timeout is 2.5 times this, 75 seconds, so the pings at
        /// 30 and 60 seconds can both go unanswered before the connection is dropped.
        /// </summary>
        protected static readonly TimeSpan PingPeriod = TimeSpan.FromSeconds(30);

        /// <summary>
        /// When set, each outgoing frame carries a header section with the caller's operation id
        /// ahead of the body.
        /// </summary>
        protected bool SendHeaders;

        #endregion

        #region Ctor and Properties

        /// <summary>
        /// Used both as the connect target and as the TLS server name.
        /// </summary>
        public string Host { get; set; }
        public IControllerLogger ControllerLogger { get; protected set; }
        /// <summary>
        /// Set to local time at the start of every pass of the connect loop, so callers can tell
        /// the loop is still running.
        /// </summary>
        public DateTime? IterationHealthTimestamp { get; set; }

        /// <summary>
        /// The value is "TS:" for a TrafficServerClient and "CT:" otherwise, followed by the
        /// object's hash code. It is passed along with every debug message event.
        /// </summary>
        public string ClientHash { get; set; }

        public bool IsController { get; set; }

        public ControllerClient(string host, int[] ports, Encoding encoding, bool useTls,
            Func<X509Certificate2> getClientCertificate, IControllerLogger logger = null,
            IMessageParser messageParser = null)
        {
            Host = host;
            _port = ports;
            Encoding = encoding;
            _useTls = useTls;
            GetClientCertificate = getClientCertificate;
            _messageParser = messageParser;
            if (logger == null)
            {
                ControllerLogger = new ControllerLoggerImplementation();
                ControllerLogger.LogInfo(GetType().Name + " Client started with internal Logger");
            }
            else
            {
                ControllerLogger = logger;
                ControllerLogger.LogInfo(GetType().Name + " started with external Logger");
            }

            // Removing before adding keeps exactly one subscription of OnStateChanged.
            ConnectionStateChanged -= OnStateChanged;
            ConnectionStateChanged += OnStateChanged;

            ClientHash = (this is TrafficServerClient ? "TS:" : "CT:") + GetHashCode();
        }

        public void CleanClientAfterRehash()
        {
        }
        #endregion

        #region Controller States

        public enum ControllerClientConnectionState
        {
            /// <summary>
            /// Initial is the enum's default value, so ConnectionState reads Initial until Start
            /// raises the first change.
            /// </summary>
            Initial,
            Disconnected,
            Connecting,
            Reconnecting,
            Connected,
        }

        public ControllerClientConnectionState ConnectionState { get; private set; }

        /// <summary>
        /// Handles the client's own state changes. On Connected it starts pinging and a background
        /// read loop; on Disconnected it stops both ping timers. Connecting and Reconnecting change
        /// nothing here.
        /// </summary>
        private void OnStateChanged(object sender, ControllerClientConnectionState from, ControllerClientConnectionState to,
            Exception e)
        {
            if (to == ControllerClientConnectionState.Connected)
            {
                StartPinging();

                // Captured once so this loop keeps reading the stream of the connection that just
                // opened, even after Start replaces _stream.
                var stream = _stream;
                AsyncHelper.RunBackgroundTask(async () =>
                    {
                        try
                        {
                            _reader = new SingleByteReader(stream);
                            // Any exception from reading or parsing ends this loop. After that, no
                            // messages are read on this connection until a later Connected state
                            // starts a new loop.
                            while (stream != null && stream.CanRead)
                            {
                                try
                                {
                                    ControllerMessage message = await ReadMessageAsync(_reader, Encoding);
                                    using (new DisposableOperationId(message.Header.OperationId))
                                    {
                                        OnDebugMessageFromClient(message, ClientHash);

                                        if (_messageParser != null)
                                        {
                                            await _messageParser.ParseMessageAsync(this, message, string.Empty, -2);
                                        }
                                    }
                                }
                                catch (IOException ex)
                                {
                                    ControllerLogger?.LogDebug("ControllerClient ReadMessageAsync -------- " + ex.Message);
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    ControllerLogger?.LogDebug("ControllerClient ReadMessageAsync [IMPORTANT] -------- " + ex.Message);
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ControllerLogger?.LogError("ControllerClient ReadMessageAsync2 -------- " + ex.Message);
                        }
                    }, false);
            }

            if (to == ControllerClientConnectionState.Disconnected)
            {
                StopPinging();
            }
        }

        public event ControllerClientConnectionStateChangedEventHandler ConnectionStateChanged;

        /// <summary>
        /// ConnectionState is updated before the event fires, so handlers that call
        /// GetConnectionState see the new state. The event fires even when from equals to, for
        /// example Disconnected followed by Disconnected.
        /// </summary>
        private void OnConnectionStateChanged(ControllerClientConnectionState to, Exception e = null)
        {
            var from = ConnectionState;
            ConnectionState = to;
            ControllerLogger?.LogInfo($"OnConnectionStateChanged: {GetType().FullName} -- {from} -> {to}");
            ConnectionStateChanged?.Invoke(this, from, to, e);
        }

        public delegate void ControllerClientConnectionStateChangedEventHandler(object sender, ControllerClientConnectionState from,
            ControllerClientConnectionState to, Exception e);

        #endregion

        #region Controller Events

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
        public event DebugMessageFromClientEventHandler DebugMessageFromClient;
        public delegate void DebugMessageFromClientEventHandler(object sender, DebugMessageFromClientEventArgs e);
        private void OnDebugMessageFromClient(ControllerMessage message, string clientHash)
        {
            DebugMessageFromClient?.Invoke(this, new DebugMessageFromClientEventArgs(message, clientHash));
        }
        /// <summary>
        /// Called with the id from a received pong. Only the id of the latest ping counts: latency
        /// is measured from when that ping was sent, and PingReply then pushes back the ping
        /// timeout.
        /// </summary>
        public void PingUpdate(string strGuid)
        {
            // Check if it is really our pong otherwise ignore it
            if (Guid.TryParse(strGuid, out var guid) && guid == PingGuid)
            {
                PongGuidTime = DateTime.UtcNow;
                var diff = PongGuidTime - PingGuidTime;
                PingReply?.Invoke(diff);
            }
        }

        public void SetEncoding(Encoding encoding)
        {
            Encoding = encoding;
        }

        /// <summary>
        /// True only for Initial and Connected, so a failure while already Connecting or
        /// Reconnecting is not reported again.
        /// </summary>
        public static bool ShouldReportDisconnect(ControllerClientConnectionState oldState)
        {
            return oldState == ControllerClientConnectionState.Initial || oldState == ControllerClientConnectionState.Connected;
        }

       


        public class ProfileErrorEventArgs : EventArgs
        {
            public ProfileErrorEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public event ProfileErrorEventHandler ProfileError;
        public delegate void ProfileErrorEventHandler(object sender, ProfileErrorEventArgs e);
        public void OnProfileError(ControllerMessage message)
        {
            ProfileError?.Invoke(this, new ProfileErrorEventArgs(message));
        }

        public class ConnectionAnnouncementEventArgs : EventArgs
        {
            public ConnectionAnnouncementEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public event ConnectionAnnouncementEventHandler ConnectionAnnouncement;

        public delegate void ConnectionAnnouncementEventHandler(object sender, ConnectionAnnouncementEventArgs e);

        public void OnConnectionAnnouncement(ControllerMessage message)
        {
            ConnectionAnnouncement?.Invoke(this, new ConnectionAnnouncementEventArgs(message));
        }

        
        /// <summary>
        /// Carries no data; raising the event is the whole signal.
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

        public class LoginResponseEventArgs : EventArgs
        {
            public LoginResponseEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public event LoginResponseEventHandler LoginResponseAnnouncement;

        public delegate void LoginResponseEventHandler(object sender, LoginResponseEventArgs e);

        public void OnLoginResponseAnnouncement(ControllerMessage message)
        {
            LoginResponseAnnouncement?.Invoke(this, new LoginResponseEventArgs(message));
        }

        /// <summary>
        /// Reuses the login response argument type.
        /// </summary>
        public event LoginResponseEventHandler ServerDiscovered;

        public void OnServerDiscovered(ControllerMessage message)
        {
            ServerDiscovered?.Invoke(this, new LoginResponseEventArgs(message));
        }

        public class ErrorResponseEventArgs : EventArgs
        {
            public ErrorResponseEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public event ErrorResponseEventHandler ErrorResponseAnnouncement;

        public delegate void ErrorResponseEventHandler(object sender, ErrorResponseEventArgs e);

        public void OnErrorResponseAnnouncement(ControllerMessage message)
        {
            ErrorResponseAnnouncement?.Invoke(this, new ErrorResponseEventArgs(message));
        }

        public class AppCommandsEventArgs : EventArgs
        {
            public AppCommandsEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public event AppCommandsEventHandler AppCommandsAnnouncement;

        public delegate void AppCommandsEventHandler(object sender, AppCommandsEventArgs e);

        public void OnAppCommandsAnnouncement(ControllerMessage message)
        {
            AppCommandsAnnouncement?.Invoke(this, new AppCommandsEventArgs(message));
        }

        public class SendlogEventArgs : EventArgs
        {
            public SendlogEventArgs(ControllerMessage controllerMessage)
            {
                ControllerMessage = controllerMessage;
            }

            public ControllerMessage ControllerMessage { get; protected set; }
        }

        public event SendlogEventHandler Sendlog;

        public delegate void SendlogEventHandler(object sender, SendlogEventArgs e);

        public void OnSendlog(ControllerMessage message)
        {
            Sendlog?.Invoke(this, new SendlogEventArgs(message));
        }

        public class CommandEventArgs : EventArgs
        {
            public CommandEventArgs(ControllerMessage controllerMessage, CommandType commandType, string id,
                string parameter)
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

        public event CommandEventHandler CommandReceived;

        public delegate void CommandEventHandler(object sender, CommandEventArgs e);

        public void OnCommandReceived(ControllerMessage message, CommandType commandType, string id, string parameter)
        {
            CommandReceived?.Invoke(this, new CommandEventArgs(message, commandType, id, parameter));
        }

        #endregion

        #region Controller Ping

        /// <summary>
        /// StartPinging subscribes ResetPingTimer to this event and DisconnectPinging removes it;
        /// PingUpdate is the only place that raises it.
        /// </summary>
        protected event PingReplyHandler PingReply;

        public delegate void PingReplyHandler(TimeSpan latency);

        /// <summary>
        /// When set, parts still queued when a connection opens are dropped just before Connected
        /// is raised, instead of being sent on the new connection.
        /// </summary>
        public bool FlushQueueOnReconnect { private get; set; }

        /// <summary>
        /// When not null, this is sent as the first frame on every new connection, before the
        /// server's first message is read.
        /// </summary>
        public string Handshake { private get; set; }

        /// <summary>
        /// Echo request that carries the current PingGuid after "echo PONG "; subclasses may supply
        /// another text.
        /// </summary>
        protected virtual string GetPingMessage()
        {
            return "echo PONG " + PingGuid;
        }

        /// <summary>
        /// The first ping goes out one PingPeriod after connecting, and the first timeout is armed
        /// at 2.5 periods. Calling this again only re-arms the timers, because each one is created
        /// only while it is still null.
        /// </summary>
        protected virtual void StartPinging()
        {
            if (_pingTimer == null)
            {
                _pingTimer = new Timer(state =>
                {
                    // A new id for each ping makes any pong for an earlier ping stale.
                    PingGuid = Guid.NewGuid();
                    PingGuidTime = DateTime.UtcNow;
                    WriteMessage(GetPingMessage());
                });
            }

            _pingTimer.Change(PingPeriod, PingPeriod);

            if (_pingTimeout == null)
            {
                // Passing TimeSpan.Zero makes the connect loop reconnect without its Reconnecting
                // wait.
                _pingTimeout = new Timer(async state =>
                {
                    await OnConnectionProblem(TimeSpan.Zero,
                        new Exception("Ping Timeout! From: " + GetHashCode().ToString()));
                });

            }

            // Removed first so the handler is never added twice, and added again after
            // DisconnectPinging unhooked it.
            PingReply -= ResetPingTimer;
            PingReply += ResetPingTimer;

            // Arms the timeout from now, so with no pong at all it fires 75 seconds after
            // connecting.
            ResetPingTimer(TimeSpan.Zero);
        }

        protected virtual void StopPinging()
        {
            // Change(-1, -1) disables the timers without disposing them, so StartPinging can reuse
            // them.
            _pingTimer?.Change(-1, -1);
            _pingTimeout?.Change(-1, -1);
        }

        /// <summary>
        /// One-shot timer: each matching pong moves the deadline to 75 seconds after that pong. For
        /// example, a pong at 30 s moves it from 75 s to 105 s.
        /// </summary>
        private void ResetPingTimer(TimeSpan latency)
        {
            _pingTimeout.Change(new TimeSpan((long)(PingPeriod.Ticks * 2.5)), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Unlike StopPinging, also unhooks the pong handler; StartPinging subscribes it again.
        /// </summary>
        protected virtual void DisconnectPinging()
        {
            _pingTimeout?.Change(-1, -1);
            PingReply -= ResetPingTimer;
        }

        #endregion

        #region Controller Part A

        public bool IsAllowLatestFuncUpdates { get; set; }

        /// <summary>
        /// Reads bytes until one frame ends. Bytes before the first start byte are skipped. A
        /// leading 7 keeps filling the header, and any later start byte switches to the body and
        /// records its value as the type. Trace: 7, "oid x", 1, "hi", 2 gives type 1, header "oid
        /// x" and body "hi"; 1, "hi", 2 gives an empty header. A 2 seen while still skipping is
        /// discarded.
        /// </summary>
        private static async Task<ControllerMessage> ReadMessageAsync(SingleByteReader reader, Encoding encoding)
        {
            SingleByteBuilder header = new SingleByteBuilder();
            SingleByteBuilder message = new SingleByteBuilder();
            // Remains 7 only when no body start byte follows the leading 7; for example 7, text, 2
            // puts the text in the header and returns an empty body.
            byte messageType = 7;
            SingleByteBuilder current = header;
            var skipToMessageBegin = true;

            while (true)
            {
                var b = await reader.Read();

                // With MultiProfileMessages the start byte is not necessarily in sync with our messages and can be bogus
                if (skipToMessageBegin && !StartReadBytes.Contains(b))
                {
                    continue;
                }

                // If we find our start byte (which is the first print message does not have a header)
                if (skipToMessageBegin && b == 7)
                {
                    skipToMessageBegin = false;
                    continue;
                }

                // When a new message start is found, we only really need the latest preceding headers
                if (StartReadBytes.Contains(b))
                {
                    current = message;
                    messageType = b;
                    skipToMessageBegin = false;
                    continue;
                }

                if (2 == b)
                {
                    // In the event of a 2 byte, we return our filled message with all headers
                    return new ControllerMessage(messageType, encoding.GetString(message.ToArray()),
                        encoding.GetString(header.ToArray()));
                }

                // Fill the appropriate place with all the information we read
                current.AddByte(b);
            }
        }


        /// <summary>
        /// Each string is split and queued separately, in the given order.
        /// </summary>
        public void WriteMessages(IEnumerable<string> messages)
        {
            foreach (var message in messages)
            {
                WriteMessage(message);
            }
        }

        /// <summary>
        /// OperationId is read from the ambient operation context when the part is created inside
        /// the caller's WriteMessage. The header therefore names the caller's operation, not the
        /// drain routine's.
        /// </summary>
        private class MessageTask
        {
            public readonly string Message;
            public readonly string OperationId;

            public MessageTask(string message)
            {
                Message = message;
                OperationId = Util.OperationContext.OperationContext.OperationId;
            }
        }

        /// <summary>
        /// Returns once the parts are queued; the write happens on the drain routine. Parts from
        /// one call are enqueued under a single lock, so parts of different calls never interleave.
        /// </summary>
        public void WriteMessage(string message, bool isAllowEchoWhenNoError = true)
        {
            IEnumerable<MessageTask> tasks = GetMessageTaskParts(message);

            lock (_messageQueue)
            {
                foreach (var task in tasks)
                    _messageQueue.Enqueue(task);
            }

            // The drain routine is created only when _sendMessages has none, so
            // isAllowEchoWhenNoError is the value from the call that created it. The Poke at the
            // end is issued on every call.
            if (!_sendMessages.HasTask)
            {
                // Peeks without removing, so a part whose write fails stays first in line.
                Func<MessageTask> peekMessage = () =>
                    {
                        lock (_messageQueue)
                        {
                            return _messageQueue.Count > 0 ? _messageQueue.Peek() : null;
                        }
                    };

                _sendMessages.SetTask(async () =>
                {
                    MessageTask nextMessage;
                    while ((nextMessage = peekMessage()) != null)
                    {
                        // Stops at the first part found while not Connected, reports it as failed
                        // and leaves it queued; Start pokes the routine again after the next
                        // successful connect.
                        if (ConnectionState != ControllerClientConnectionState.Connected)
                        {
                            FailedToSendMessage?.Invoke(this, nextMessage.Message, nextMessage.OperationId, true);
                            return;
                        }
                        try
                        {
                            await WriteMessageToServer(nextMessage, false);

                            lock (_messageQueue)
                            {
                                // FlushQueueOnReconnect may have cleared the queue during the
                                // write, so the count is checked first.
                                if (_messageQueue.Count > 0)
                                    _messageQueue.Dequeue();
                            }

                            // On success FailedToSendMessage is raised with isFailed left false,
                            // so handlers must check that flag.
                            if (isAllowEchoWhenNoError)
                                FailedToSendMessage?.Invoke(this, nextMessage.Message, nextMessage.OperationId);
                        }
                        catch (Exception e)
                        {
                            // A failed write marks the connection Disconnected with the default
                            // 5-second reconnect delay. After the 1-second pause, the state check
                            // stops the loop unless a reconnect has already completed, and the
                            // part stays queued.
                            await OnConnectionProblem(null, e);
                            FailedToSendMessage?.Invoke(this, nextMessage.Message, nextMessage.OperationId, true);
                            await Task.Delay(TimeSpan.FromSeconds(1));
                        }
                    }
                });
            }

            _sendMessages.Poke();
        }

        /// <summary>
        /// Cuts the text into runs of MaxMessageLength chars. A single run is sent as is; when
        /// there are several, each gets a "Messagepart i/n id " prefix, and all share one new GUID.
        /// For example, 8000 chars give parts of 3700, 3700 and 600, prefixed 1/3, 2/3 and 3/3.
        /// Exactly 3700 chars stay one part, and an empty string yields no parts, so nothing is
        /// queued.
        /// </summary>
        private static List<MessageTask> GetMessageTaskParts(string message)
        {
            var messages = new List<string>();
            var line = "";
            int length = 0;
            foreach (var c in message)
            {
                if (length < MaxMessageLength)
                {
                    line += c;
                    length++;
                }
                else
                {
                    messages.Add(line);
                    line = c.ToString();
                    length = 1;
                }
            }
            if (length > 0)
            {
                messages.Add(line);
            }

            if (messages.Count == 1)
                return messages.Select(x => new MessageTask(x)).ToList();

            var tasks = new List<MessageTask>();
            int lengthMessages = messages.Count;
            string id = Guid.NewGuid().ToString();

            for (int i = 0; i < lengthMessages; i++)
                tasks.Add(new MessageTask($"Messagepart {i + 1}/{lengthMessages} {id} {messages[i]}"));

            return tasks;
        }

        #endregion

        #region Controller Part B

        public delegate void FailedToSendMessageHandler(object sender, string message, string operationId, bool isFailed = false);

        public event FailedToSendMessageHandler FailedToSendMessage;

        /// <summary>
        /// Frames the part as 7, "oid " and the operation id when SendHeaders is set, then 1, the
        /// body and 2, all in Encoding. hasLock tells whether the caller already holds
        /// _streamSemaphore, as Start does while sending the Handshake. Otherwise the semaphore is
        /// taken here for the write and the flush.
        /// </summary>
        private async Task WriteMessageToServer(MessageTask task, bool hasLock)
        {
            ByteBuilder bytes = new ByteBuilder();
            IOException ioException = null;

            if (SendHeaders)
            {
                bytes.AddByte(7);
                bytes.AddReference(Encoding.GetBytes("oid " + task.OperationId));
            }

            bytes.AddByte(1);
            bytes.AddReference(Encoding.GetBytes(task.Message));
            bytes.AddByte(2);

            if (!hasLock)
            {
                await _streamSemaphore.WaitAsync();
            }

            try
            {
                if (_stream.CanWrite)
                {
                    await _stream.WriteAsync(bytes.ToArray(), 0, bytes.Length).ConfigureAwait(false);
                    await _stream.FlushAsync();
                }
                else
                {
                    // A stream that cannot be written counts as an I/O failure, so callers treat
                    // it like a broken connection.
                    ioException = new IOException("Cannot write to stream");
                    throw ioException;
                }
            }
            catch (Exception e)
            {
                // Every failure is logged and passed on; the drain routine turns it into
                // OnConnectionProblem.
                ControllerLogger?.LogException(e, "TS client failed to write message to server");
                throw;
            }
            finally
            {
                if (!hasLock)
                {
                    _streamSemaphore.Release();
                }

                if (ioException != null)
                {
                    // ControllerClient needs to know for ping to cease and connection reset
                    throw ioException;
                }
            }
        }

        #endregion

        #region Controller Part C


        public ControllerClientConnectionState GetConnectionState()
        {
            return ConnectionState;
        }

        /// <summary>
        /// Returns at once; the connect loop runs in the background until Disconnect clears
        /// _shouldBeConnected.
        /// </summary>
        public void Start()
        {
            _shouldBeConnected = true;
            // Closes the socket and the stream, swallowing errors. It runs before each new
            // attempt, after a failed one and when the loop ends.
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
                    IterationHealthTimestamp = DateTime.Now;
                    using (new DisposableOperationId(null))
                    {
                        // Only a missing or disconnected socket triggers a connect pass; otherwise
                        // the pass just waits a second.
                        if (_tcpClient == null || _tcpClient.SafeIsConnected() == false)
                        {
                            

                            // The delay is read and cleared in one step, so each
                            // OnConnectionProblem delays at most one attempt. A delay of zero, as
                            // the ping timeout sends, skips both the Reconnecting state and the
                            // wait.
                            TimeSpan? delay = _customReconnectDelay;
                            _customReconnectDelay = null;

                            if (delay != null && delay.Value.TotalMilliseconds > 0)
                            {
                                OnConnectionStateChanged(ControllerClientConnectionState.Reconnecting);
                                await Task.Delay(delay.Value);
                            }
                            

                            OnConnectionStateChanged(ControllerClientConnectionState.Connecting);

                            // Held for the whole attempt so no frame is written to a half-built
                            // stream. The finally below releases it on every path, including
                            // continue.
                            await _streamSemaphore.WaitAsync();

                            // Fetched before the try so the catch can log its thumbprint.
                            X509Certificate2 clientCertificate = GetClientCertificate?.Invoke();

                            try
                            {
                                // Very important: Drop old connection
                                if (_tcpClient != null)
                                {
                                    cleanup();
                                }
                                
                                // The first attempt, and any attempt after a success, uses
                                // _portIndex as is. An attempt after a failure uses it and then
                                // advances it, wrapping at the end. With ports [A, B] from the
                                // start, repeated failures try A, A, B, A, B.
                                var portToConnect = _port[_portOk == false ? _portIndex++ : _portIndex];
                                if (_portIndex == _port.Length) _portIndex = 0;
                                // Stays false until the attempt fully succeeds below, so any
                                // failure along the way advances the port next time.
                                _portOk = false;

                                // Waits up to 20 seconds for the TCP connect.
                                _tcpClient = TryConnect(Host, portToConnect, 20000);
                                _stream = _tcpClient.GetStream();

                                if (_useTls)
                                {
                                    // Validation uses the process-wide ServicePointManager
                                    // callback. With a client certificate the handshake is fixed
                                    // to TLS 1.2 without revocation checks; without one, the
                                    // single-argument overload is used.
                                    SslStream sslStream = new SslStream(_stream, false, ServicePointManager.ServerCertificateValidationCallback);
                                    _stream = sslStream;
                                    if (clientCertificate != null)
                                    {
                                        await sslStream.AuthenticateAsClientAsync(Host,
                                            new X509CertificateCollection(new X509Certificate2[] { clientCertificate }),
                                            SslProtocols.Tls12, false);
                                    }
                                    else
                                    {
                                        await sslStream.AuthenticateAsClientAsync(Host);
                                    }
                                }

                                if (Handshake != null)
                                {
                                    // hasLock is true because this method already holds
                                    // _streamSemaphore.
                                    await WriteMessageToServer(new MessageTask(Handshake), true);
                                }
                                // The server's first frame is read here with its own reader,
                                // before Connected is raised. The read loop that OnStateChanged
                                // starts only sees later frames.
                                var message = await ReadMessageAsync(new SingleByteReader(_stream), Encoding);
                                using (new DisposableOperationId(message.Header.OperationId))
                                {
                                    OnDebugMessageFromClient(message, ClientHash);

                                    if (_messageParser != null)
                                    {
                                        await _messageParser.ParseMessageAsync(this, message, string.Empty, -2);
                                    }
                                }

                                if (FlushQueueOnReconnect)
                                {
                                    lock (_messageQueue)
                                    {
                                        _messageQueue.Clear();
                                    }
                                }

                                // Raising Connected starts pinging and the read loop. It must come
                                // after the stream is ready and before the drain routine is poked,
                                // because that routine stops whenever the state is not Connected.
                                OnConnectionStateChanged(ControllerClientConnectionState.Connected);


                                if (_sendMessages.HasTask)
                                {
                                    _sendMessages.Poke();
                                }

                                // Only now does the port count as good, so the next reconnect uses
                                // _portIndex without advancing it first.
                                _portOk = true;
                            }
                            catch (Exception e)
                            {
                                // A failure in the connect, TLS, handshake or first read is
                                // reported as Reconnecting with its exception. The loop then waits
                                // ReconnectDelay and retries on the next port.
                                OnConnectionStateChanged(ControllerClientConnectionState.Reconnecting, e);
                                await Task.Delay(ReconnectDelay);
                                if (clientCertificate != null)
                                {
                                    ControllerLogger?.LogDebug("Failed certificate thumbprint is " +
                                                               clientCertificate?.Thumbprint);
                                }

                                cleanup();
                                // Skips the 1-second pause at the end of the loop, because
                                // ReconnectDelay was already waited.
                                continue;
                            }
                            finally
                            {
                                _streamSemaphore.Release();
                            }
                        }
                    }
                    
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }

                // Reached after Disconnect. It raises Disconnected, which stops the ping timers
                // while OnStateChanged is still subscribed, then closes everything under the
                // semaphore so no write is in progress.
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
        /// Starts an asynchronous connect and blocks the calling thread for up to timeoutMSec. It
        /// returns the client only when the callback reports success. A callback failure rethrows
        /// the stored exception, and a timeout closes the client and throws TimeoutException.
        /// </summary>
        public static TcpClient TryConnect(string serverIp, int port, int timeoutMSec)
        {
            TcpClient c = new TcpClient();
            var attempt = new ConnectAttempt { Client = c };
            //Async Call 
            c.BeginConnect(serverIp, port, new AsyncCallback(OnTcpConnected), attempt);
            //Wait for signal 
            if (attempt.ThreadSynchObject.WaitOne(timeoutMSec, false))
            {
                if (attempt.IsSocketConnected)
                {
                    return c;
                }
                else
                {
                    throw attempt.SocketException != null ? attempt.SocketException : new TimeoutException("Socket TimeOut");
                }
            }
            else
            {
                c.Close();
                throw new TimeoutException("Socket TimeOut");
            }
        }

        /// <summary>
        /// Runs when BeginConnect completes. If the client's socket is gone, EndConnect is skipped
        /// and the attempt stays unconnected. Any exception from EndConnect is stored for
        /// TryConnect to throw, and the signal is set in every case.
        /// </summary>
        private static void OnTcpConnected(IAsyncResult asyncresult)
        {
            var attempt = (ConnectAttempt)asyncresult.AsyncState;
            try
            {
                attempt.IsSocketConnected = false;
                TcpClient tcpclient = attempt.Client;
                if (tcpclient.Client != null)
                {
                    tcpclient.EndConnect(asyncresult);
                    attempt.IsSocketConnected = true;
                }
            }
            catch (Exception ex)
            {
                attempt.IsSocketConnected = false;
                attempt.SocketException = ex;
            }
            attempt.ThreadSynchObject.Set();
        }

        /// <summary>
        /// Marks the connection Disconnected and closes the socket, so the connect loop sees it as
        /// down and reconnects. delayBeforeRetry is waited before that reconnect: null means 5
        /// seconds, and the ping timeout passes zero for no wait. The stream itself is left to the
        /// loop's cleanup.
        /// </summary>
        public async Task OnConnectionProblem(TimeSpan? delayBeforeRetry, Exception e = null)
        {
            await _streamSemaphore.WaitAsync();

            try
            {
                _customReconnectDelay = delayBeforeRetry ?? TimeSpan.FromSeconds(5);
                OnConnectionStateChanged(ControllerClientConnectionState.Disconnected, e);
                NoExceptions.Run(() => _tcpClient?.Close());
            }
            finally
            {
                _streamSemaphore.Release();
            }
        }

        /// <summary>
        /// Closes the socket and stream under the semaphore; if the loop is still running, it
        /// connects again on its next pass. Declared async void, so callers cannot await the close.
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
        /// Only asks the loop to stop and stops the pong timeout. The loop notices on its next
        /// check, then closes the connection and raises Disconnected.
        /// </summary>
        public virtual void Disconnect()
        {
            _shouldBeConnected = false;
            DisconnectPinging();
        }

        /// <summary>
        /// Disconnect ends the loop and the pong watch, and StopPinging halts the ping sender.
        /// Unhooking OnStateChanged keeps later state changes from restarting pings, and Reconnect
        /// closes the socket now instead of waiting for the loop.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            StopPinging();
            ConnectionStateChanged -= OnStateChanged;
            Reconnect();
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Only logs; closing the connection is left to Dispose.
        /// </summary>
        ~ControllerClient()
        {
            ControllerLogger?.LogInfo("ControllerClient Disposed - " + ClientHash);
        }

        #endregion

        
    }

    public class UpdateEventArgs : EventArgs
    {
        #region Ctor and Fields

        public UpdateEventArgs()
        {
            
        }

        #endregion
    }

    /// <summary>
    /// Fallback logger used when the constructor gets none; each method prefixes a level tag and
    /// hands the text to WriteMessage.
    /// </summary>
    internal class ControllerLoggerImplementation : IControllerLogger
    {
        public void LogMessage(string message)
        {
            LogInfo(message);
        }

        public void LogInfo(string message)
        {
            WriteMessage("INFO: " + message);
        }

        public void LogError(string message)
        {
            WriteMessage("ERROR: " + message);
        }

        public void LogWarning(string message)
        {
            WriteMessage("WARNING: " + message);
        }

        public void LogDebug(string message)
        {
            WriteMessage("DEBUG: " + message);
        }

        public void LogException(Exception ex, string message)
        {
            WriteMessage($"EXCEPTION: {message} - {ex}");
        }

        private void WriteMessage(string message)
        {
            
        }
    }


}
