/*
 * A controller client for the traffic server, built on ControllerClient. The constructor picks a
 * handshake string based on the client type, enables headers and makes this client the
 * process-wide telemetry channel. The On* methods take a ControllerMessage whose Value is
 * space-separated text, parse it into typed EventArgs and raise the matching event. When parsing
 * fails, the alarm and project messages are dropped, while the zone messages are still raised with
 * default or null payloads. Outgoing telemetry is serialized to JSON, base64-encoded and sent as a
 * "telemetry " message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Veltelio.Utils.Crypto;
using TrafficServerClientLib;
using UnityEnums = TrafficServerClientLib.TrafficServer.UnityEnums;
using static Veltelio.TrafficServerClient;

namespace Veltelio
{
    public class TrafficServerClient : ControllerClient, IControllerClient
    {
        /// <summary>
        ///   Events can have acance to be triggered several times in a single transaction, on sending it is recommended
        ///   to keep track of what event has been sent and not send the same event again as it probably is just a duplicate
        /// </summary>
        public class EventReceivedEventArgs
        {
            public EventReceivedEventArgs(DateTime timestamp, string subject, string text)
            {
                Timestamp = timestamp;
                Subject = subject;
                Text = text;
            }

            /// <summary>
            /// The protected setters make these read-only to handlers while still letting
            /// subclasses set them.
            /// </summary>
            public DateTime Timestamp { get; protected set; }
            public string Subject { get; protected set; }
            public string Text { get; protected set; }

            /// <summary>
            /// OnEventReceived uses this as the start of the subject, with a space and the
            /// operation id after it.
            /// </summary>
            public static readonly string NudgeEvent = "NudgeEventChangedNotification";
        }

        public class AlarmReceivedEventArgs
        {
            public AlarmReceivedEventArgs(
                UnityEnums.GuidType guidType,
                Guid guid,
                UnityEnums.AlarmTypeCodes alarmCode,
                UnityEnums.AlarmStateCodes status
            )
            {
                GuidType = guidType;
                Guid = guid;
                AlarmCode = alarmCode;
                Status = status;
            }

            public UnityEnums.GuidType GuidType { get; protected set; }
            public Guid Guid { get; protected set; }
            public UnityEnums.AlarmTypeCodes AlarmCode { get; protected set; }
            public UnityEnums.AlarmStateCodes Status { get; protected set; }

            /// <summary>
            /// OnAlarmReceived skips this many leading characters, including the trailing space,
            /// before splitting the rest of the message.
            /// </summary>
            public static readonly string ALARM = "ALARM ";
        }

        public class ClientDeviceConfigModifiedEventArgs : BaseEventArgs
        {
            public ClientDeviceConfigModifiedEventArgs(string? operationId = null) : base(operationId)
            {
            }
        }

        public class ZoneModifiedEventArgs : BaseEventArgs
        {
            public Guid ZoneId { get; protected set; }
            public int ZoneChangeType { get; protected set; }
            public DateTime TimeStamp { get; protected set; }

            public ZoneModifiedEventArgs(Guid zoneId, int zoneChangeType, DateTime timeStamp, string? operationId = null)
                : base(operationId)
            {
                ZoneId = zoneId;
                ZoneChangeType = zoneChangeType;
                TimeStamp = timeStamp;
            }
        }

        public class ZoneEventModifiedEventArgs : BaseEventArgs
        {
            public TrafficServer.ZoneEventUpdate ZoneEventUpdate { get; protected set; }

            public ZoneEventModifiedEventArgs(TrafficServer.ZoneEventUpdate zoneEventUpdate, string? operationId = null)
                : base(operationId)
            {
                ZoneEventUpdate = zoneEventUpdate;
            }
        }

        public class ZonePresenceModifiedEventArgs : BaseEventArgs
        {
            public TrafficServer.ZonePresenceUpdate ZonePresenceUpdate { get; protected set; }

            public ZonePresenceModifiedEventArgs(TrafficServer.ZonePresenceUpdate zonePresenceUpdate, string? operationId = null)
                : base(operationId)
            {
                ZonePresenceUpdate = zonePresenceUpdate;
            }
        }

        public class NewProjectModifiedEventArgs : BaseEventArgs
        {
            public Guid ProjectId { get; protected set; }
            public DateTime NewTimestamp { get; protected set; }
            public int DelayInSec { get; protected set; }

            /// <summary>
            /// OnProjectModified never passes delayInSec, so events it raises always carry 0.
            /// </summary>
            public NewProjectModifiedEventArgs(Guid projectId, DateTime newTimestamp, string operationId = null, int delayInSec = 0)
                : base(operationId)
            {
                ProjectId = projectId;
                DelayInSec = delayInSec;
                NewTimestamp = newTimestamp;
            }
        }

        public delegate void AlarmReceivedEventHandler(object sender, AlarmReceivedEventArgs e);

        public delegate void ClientDeviceConfigModifiedEventHandler(object sender, ClientDeviceConfigModifiedEventArgs e);

        public delegate void EventReceivedEventHandler(object sender, EventReceivedEventArgs e);

        public delegate void NewProjectModifiedEventHandler(object sender, NewProjectModifiedEventArgs e);

        public delegate void ZoneEventModifiedEventHandler(object sender, ZoneEventModifiedEventArgs e);

        public delegate void ZoneModifiedEventHandler(object sender, ZoneModifiedEventArgs e);

        public delegate void ZonePresenceModifiedEventHandler(object sender, ZonePresenceModifiedEventArgs e);

        /// <summary>
        /// The list has a single entry, and GetPorts returns this same array for every client type.
        /// </summary>
        private static readonly int[] Ports =
        {
            3430
        };

        public event EventReceivedEventHandler EventReceived;

        public virtual void OnEventReceived(ControllerMessage message)
        {
            // The timestamp is the local time at which the event is raised, not a time read from
            // the message. For an operation id "abc", the subject is
            // "NudgeEventChangedNotification abc", and the text is the raw message value.
            EventReceived?.Invoke(this,
                new EventReceivedEventArgs(DateTime.Now,
                    EventReceivedEventArgs.NudgeEvent + " " + message.Header.OperationId,
                    message.Value));
        }

        public virtual void OnEventReceived(DateTime timestamp, string subject, string text) =>
            EventReceived?.Invoke(this, new EventReceivedEventArgs(timestamp, subject, text));

        public event AlarmReceivedEventHandler AlarmReceived;

        public virtual void OnAlarmReceived(ControllerMessage message)
        {
            // For a value "ALARM 1 <guid> 5  2", the first six characters are skipped. The rest is
            // split on spaces, and the empty entries left by doubled spaces are removed, giving
            // ["1", "<guid>", "5", "2"].
            var pars = message.Value.Substring(AlarmReceivedEventArgs.ALARM.Length).Split(' ')
                .Where(p => !String.IsNullOrWhiteSpace(p)).ToList();

            // Messages with fewer than four fields are dropped without an event. Any fields after
            // the fourth are ignored.
            if(pars.Count < 4)
            {
                return;
            }

            Guid alarmGuid;
            // All four fields must parse, or no event is raised. The integers are cast straight to
            // the enums, so a number with no named member passes through as a raw value.
            if(pars[0].TryParseInvariantInt(out var guidType)
                && Guid.TryParse(pars[1], out alarmGuid)
                && pars[2].TryParseInvariantInt(out var alarmCode)
                && pars[3].TryParseInvariantInt(out var status))
            {
                AlarmReceived?.Invoke(this,
                    new AlarmReceivedEventArgs((UnityEnums.GuidType) guidType,
                        alarmGuid, (UnityEnums.AlarmTypeCodes) alarmCode, (UnityEnums.AlarmStateCodes) status
                    )
                );
            }
        }

        public event ClientDeviceConfigModifiedEventHandler ClientDeviceConfigModified;

        /// <summary>
        /// The operation id is passed through unchanged and may be null.
        /// </summary>
        public virtual void OnClientDeviceConfigModified(string oprtationId) =>
            ClientDeviceConfigModified?.Invoke(this, new ClientDeviceConfigModifiedEventArgs(oprtationId));

        public event ZoneModifiedEventHandler ZoneModified;

        public virtual void OnZoneModified(ControllerMessage message)
        {
            // The layout expected is a keyword, then the zone GUID, the timestamp and the change
            // type. The value is uppercased before it is split.
            string[] pars = message.Value.ToUpperInvariant().Split(' ');

            var zoneId = Guid.Empty;
            // If parsing fails, zoneId is Guid.Empty and the event is still raised with it.
            Guid.TryParse(pars[1], out zoneId);

            // This uses the current culture. If parsing fails, timeStamp is DateTime.MinValue and
            // changeType below becomes 0, and the event still fires.
            DateTime.TryParse(pars[2], out var timeStamp);

            int.TryParse(pars[3], out var changeType);

            ZoneModified?.Invoke(this,
                new ZoneModifiedEventArgs(zoneId, changeType, timeStamp, message.Header.OperationId));
        }

        public event ZoneEventModifiedEventHandler ZoneEventModified;

        public virtual void OnZoneEventModified(ControllerMessage message)
        {
            // The payload stays null if splitting, decoding or deserializing throws. The event is
            // raised anyway, so handlers must check for null.
            TrafficServer.ZoneEventUpdate zoneUpdate = null;

            try
            {
                var pars = message.Value.Split(' ');
                // The second field is base64 of UTF-8 JSON. Crypt.Base64Decode also accepts the
                // '-', '_' and ',' variants.
                zoneUpdate = JsonConvert.DeserializeObject<TrafficServer.ZoneEventUpdate>(Crypt.Base64DecodeString(pars[1]));
            }
            catch
            {
            }

            ZoneEventModified?.Invoke(this,
                new ZoneEventModifiedEventArgs(zoneUpdate,
                    message.Header.OperationId));
        }

        public event ZonePresenceModifiedEventHandler ZonePresenceModified;

        public virtual void OnZonePresenceModified(ControllerMessage message)
        {
            // This is the same pattern as the zone event update: any failure leaves a null
            // payload, and the event is still raised.
            TrafficServer.ZonePresenceUpdate zoneUpdate = null;

            try
            {
                var pars = message.Value.Split(' ');
                zoneUpdate = JsonConvert.DeserializeObject<TrafficServer.ZonePresenceUpdate>(Crypt.Base64DecodeString(pars[1]));
            }
            catch
            {
            }

            ZonePresenceModified?.Invoke(this,
                new ZonePresenceModifiedEventArgs(zoneUpdate,
                    message.Header.OperationId));
        }

        public event NewProjectModifiedEventHandler NewProjectModified;

        public virtual void OnProjectModified(ControllerMessage message)
        {
            // Field 1 must be the project GUID and field 2 the timestamp. If either fails to
            // parse, the message is dropped.
            string[] pars = message.Value.ToUpperInvariant().Split(' ');

            if(Guid.TryParse(pars[1], out var projectId) && DateTime.TryParse(pars[2], out var newTimestamp))
            {
                // DateTime.TryParse marks strings that carry an offset or "Z" as Local, and those
                // are converted to UTC here. A plain time with no zone stays Unspecified and is
                // passed on exactly as it was parsed.
                if(newTimestamp.Kind != DateTimeKind.Unspecified)
                {
                    newTimestamp = newTimestamp.ToUniversalTime();
                }

                NewProjectModified?.Invoke(this,
                    new NewProjectModifiedEventArgs(projectId, newTimestamp, message.Header.OperationId));
            }
        }

        /// <summary>
        /// The ping text is the fixed prefix followed by the base class's PingGuid.
        /// </summary>
        protected override string GetPingMessage() => "GIMME PONG " +  PingGuid;

        public TrafficServerClient(
            string trafficServerHostAddress,
            bool useTls = true,
            Func<X509Certificate2>? getClientCertificate = null,
            UnityEnums.ClientType clientType = UnityEnums.ClientType.HealthCare,
            Token? token = null,
            Guid? zoneId = null,
            IControllerLogger? controllerLogger = null,
            IMessageParser? messageParser = null,
            // ReSharper disable once RedundantArgumentDefaultValue
            Guid? projectId = null)
            : base(trafficServerHostAddress, GetPorts(clientType), System.Text.Encoding.UTF8, useTls, getClientCertificate, controllerLogger, messageParser)
        {
            SendHeaders = true;

            // A client type with no case here leaves Handshake as the base class set it.
            switch(clientType)
            {
                case UnityEnums.ClientType.HealthCare:
                    Handshake = BuildHeathCareHandshake(token);
                    break;
                case UnityEnums.ClientType.WallPanelG2:
                    // WallPanelG2 needs both a project and a zone id, TouchV3 needs only a zone id
                    // and HealthCare needs neither. A missing id throws before any handshake is
                    // built.
                    if(projectId == null || zoneId == null)
                    {
                        throw new ArgumentNullException("ProjectId and ZoneId must be given");
                    }
                    Handshake = BuildTouchHandshake(token, projectId!.Value, zoneId!.Value);
                    break;
                case UnityEnums.ClientType.TouchV3:
                    if (zoneId == null)
                    {
                        throw new ArgumentNullException("ZoneId must be given");
                    }
                    Handshake = BuildTouchV3Handshake(token, zoneId!.Value);
                    break;
            }

            // This overwrites the static channel, so Telemetry.Write anywhere in the process goes
            // through the client constructed most recently.
            Telemetry.SetChannel(WriteTelemetry);
        }

        public int Port { get; protected set; }

        public Guid? ControllerId { get; protected set; }
        public DateTime? ControllerLicenseExpireTimeLocal { get; protected set; }

        /// <summary>
        /// Each handshake joins tags with the token id and secret, the base class Host and the same
        /// feet value formatted invariantly. HealthCare puts the dev tag first, while the two touch
        /// variants put it after their ids.
        /// </summary>
        protected string BuildHeathCareHandshake(Token token) =>
            $"<dev>HEALTHCARE</dev><tokenId>{token.Id}</tokenId><secret>{token.Secret}</secret><host>{Host}</host>" +
            $"<feet>{16.ToInvariantString()}</feet>";

        protected string BuildTouchHandshake(Token token, Guid projectId, Guid zoneId) =>
            $"<tokenId>{token.Id}</tokenId><secret>{token.Secret}</secret><host>{Host}</host>" +
            $"<projectId>{projectId}</projectId><zoneId>{zoneId}</zoneId><dev>TOUCH</dev>" +
            $"<feet>{16.ToInvariantString()}</feet>";

        protected string BuildTouchV3Handshake(Token token, Guid zoneId) =>
            $"<tokenId>{token.Id}</tokenId><secret>{token.Secret}</secret><host>{Host}</host>" +
            $"<zoneId>{zoneId}</zoneId><dev>TOUCH_V3</dev>" +
            $"<feet>{16.ToInvariantString()}</feet>";

        /// <summary>
        /// This changes the passed record by adding two properties. With the Dictionary created
        /// here, writing the same instance a second time throws on the duplicate keys.
        /// </summary>
        public void WriteTelemetry(Telemetry telemetry)
        {
            telemetry.Properties ??= new Dictionary<string, string>();

            // The device time is formatted with the current culture, not the invariant one.
            telemetry.Properties.Add("Device time utc", DateTime.UtcNow.ToString());
            telemetry.Properties.Add("Local Ip Address", Util.IpHelper.GetLocalIpAddress());

            // The record is serialized to JSON, encoded as UTF-8 and then as standard base64,
            // giving "telemetry <base64>".
            var message = $"telemetry {Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(telemetry)))}";
            WriteMessage(message, true);
        }

        /// <summary>
        /// clientType is ignored, so every client type uses the same port list.
        /// </summary>
        private static int[] GetPorts(UnityEnums.ClientType clientType) => Ports;
    }
}
