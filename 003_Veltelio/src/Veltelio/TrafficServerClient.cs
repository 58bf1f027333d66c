/*
 * Connects to the traffic server as one kind of client and turns its text lines into typed events
 * and calls on shared project state. The constructor picks a port list and a login handshake by
 * client type and routes telemetry through this connection. Every incoming line goes through
 * ParseMessageAsync. It answers the WELCOME/UNICODE negotiation, reacts to LOGIN-TO status codes
 * by scheduling reconnects, and decodes event, project, zone, alarm and RPC notifications. Some
 * branches return early and skip the base class parsing, and the rest fall through to it. A
 * one-shot ping timer, reset on every ping reply, forces a reconnect when the server goes quiet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Veltelio.ControllerLogger;
using Veltelio.UnityWebService.Client;
using Veltelio.Util;
using Veltelio.Util.OperationContext;

namespace Veltelio
{
	public class TrafficServerClient : ControllerClient, IControllerClient
	{
		/// <summary>
		/// Epoch for "&lt;t&gt;" timestamps in DB:EVENT lines, which carry whole seconds since this
		/// point; this copy has unspecified kind and is used as is.
		/// </summary>
		private static DateTime _nineteenEighty = new DateTime(1980, 1, 1);
		/// <summary>
		/// The same epoch with UTC kind, for "&lt;t&gt;U" timestamps that are converted to local
		/// time after the seconds are added.
		/// </summary>
		private static DateTime _nineteenEightyUtc = new DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Utc);


		/// <summary>
		/// Ports handed to the base client for non-HealthCare clients; the HealthCare list below is
		/// this list without 81, 82 and 110.
		/// </summary>
		private static readonly int[] _ports = { 3428, 81, 82, 110, 3429, 3430, 3431, 3432};
		private static readonly int[] _healthCarePorts = { 3428, 3429, 3430, 3431, 3432};
		internal static readonly Encoding _utf8 = Encoding.UTF8;

		/// <summary>
		/// The token argument is read only for HealthCare clients; the other types build their
		/// handshake from ProjectData.Global.Token.
		/// </summary>
		public TrafficServerClient(string trafficServerHostAddress, bool useTls = true, ClientType clientType = ClientType.Veltelio, Token token = null, Guid? zoneId = null, IControllerLogger controllerLogger = null, IMessageParser messageParser = null)
			: base(trafficServerHostAddress, GetPorts(clientType), Encoding.UTF8, useTls, controllerLogger, messageParser)
		{
			SendHeaders = true;
			switch (clientType)
			{
				case ClientType.HealthCare:
					Handshake = BuildHeathCareHandshake(token);
					break;
				case ClientType.WallPanelG2:
					// WallPanelG2 needs a zone id; a null zoneId makes .Value throw
					// InvalidOperationException here.
					Handshake = BuildTouchHandshake(ProjectData.Global.Token, ProjectData.Global.Project.Id, zoneId!.Value);
					break;
				default:
					Handshake = BuildHandshake(ProjectData.Global.Token, ProjectData.Global.Project, zoneId);
					break;
			}

			// Set this so telemetry is wrote via TrafficServerClient instead of idserver or WSServer.
			Veltelio.Telemetry.SetChannel(WriteTelemetry);
		}

		private static int[] GetPorts(ClientType clientType)
		{
			if (clientType == ClientType.HealthCare)
			{
				return _healthCarePorts;
			}

			return _ports;
		}

		/// <summary>
		/// Builds the concatenated-element login string; the mac element appears only when the
		/// project's controller has a MAC address, because concatenating null adds nothing.
		/// </summary>
		protected static string BuildHandshake(Token token, Project project, Guid? zoneId = null)
		{
			var secret = token.Secret;
			var handshake =
				$"<tokenId>{token.Id}</tokenId><secret>{secret}</secret><host>{token.Hostname}</host>" +
				(project.Controller?.MacAddress != null ? "<mac>" + project.Controller.MacAddress + "</mac>" : null) +
				"<dev>WEB</dev>";
				
			// Every handshake variant ends its device fields with a feet element holding the fixed
			// value 16 in invariant format.
			handshake += "<feet>" + 16.ToInvariantString() + "</feet>";

			// The zone element is added only when a zone id was given.
			if (zoneId != null)
			{
				handshake += $"<zoneId>{zoneId}</zoneId>";
			}

			return handshake;
		}

		/// <summary>
		/// The HealthCare handshake leads with its dev element and carries no mac, project or zone
		/// fields.
		/// </summary>
		protected static string BuildHeathCareHandshake(Token token)
		{
			var secret = token.Secret;
			var handshake =
				$"<dev>HEALTHCARE</dev><tokenId>{token.Id}</tokenId><secret>{secret}</secret><host>{token.Hostname}</host>";
				
			handshake += "<feet>" + 16.ToInvariantString() + "</feet>";

			return handshake;
		}


		/// <summary>
		/// Unlike BuildHandshake, this variant always sends both project and zone ids and never a
		/// MAC.
		/// </summary>
		protected static string BuildTouchHandshake(Token token, Guid projectId, Guid zoneId)
		{
			var secret = token.Secret;
			var handshake =
				$"<tokenId>{token.Id}</tokenId><secret>{secret}</secret><host>{token.Hostname}</host>" +
				$"<projectId>{projectId.ToString()}</projectId>" +
				$"<zoneId>{zoneId.ToString()}</zoneId>" +
				"<dev>WEB</dev>";

			handshake += "<feet>" + 16.ToInvariantString() + "</feet>";
			return handshake;
		}

		public int Port { get; protected set; }
		public Guid? ControllerId { get; protected set; }
		public DateTime? ControllerLicenseExpireTimeLocal { get; protected set; }

		/// <summary>
		/// Holds the last event list fetched by GetEventsAsync; it is null until the first fetch
		/// and again after OnEventReceived clears it.
		/// </summary>
		protected List<Event> CachedEvents;
		public Task<IEnumerable<Event>> GetEventsAsync()
		{
			return GetEventsAsync(CancellationToken.None);
		}

		/// <summary>
		/// Returns the cache without fetching, so callers get null when nothing has been loaded
		/// since the last incoming event.
		/// </summary>
		public IEnumerable<Event> GetCachedEvents()
		{
			return CachedEvents;
		}

		/// <summary>
		/// Always queries the web service and replaces the cache with a materialized list, so later
		/// enumeration does not query again.
		/// </summary>
		public async Task<IEnumerable<Event>> GetEventsAsync(CancellationToken cancellationToken)
		{
			var events = await ProjectData.WebClient.GetProjectEventsAsync(ProjectData.Global.Token, ProjectData.Global.Project, cancellationToken);
			CachedEvents = events.ToList();
			return CachedEvents;
		}

		/// <summary>
		/// Creates a new WebClient against the token's host on each call rather than reusing a
		/// shared instance.
		/// </summary>
		public async Task<GetControllerFirmwareResponse> GetFirmwareAsync(string controllerIdentifier)
		{
			var webClient = new WebClient(ProjectData.Global.Token.Hostname, null, false, null, ProjectData.Logger);
			var response = await webClient.GetFirmwareAsync(ProjectData.Global.Token, controllerIdentifier, "spux", "updatestatus");;
			return response;
		}

		public async Task<GetControllerDetailsResponse> GetControllerDetailsAsync(string controllerIdentifier)
		{
			var webClient = new WebClient(ProjectData.Global.Token.Hostname, null, false, null, ProjectData.Logger);
			var response = await webClient.GetControllerDetailsAsync(ProjectData.Global.Token, controllerIdentifier);;
			return response;
		}

		#region Overridden Methods

		public event EventReceivedEventHandler EventReceived;
		public event AlarmReceivedEventHandler AlarmReceived;
		public virtual void OnAlarmReceived(GuidType guidType, Guid guid, AlarmTypeCodes alarmCode, AlarmStateCodes status)
		{
			AlarmReceived?.Invoke(this, new AlarmReceivedEventArgs(guidType, guid, alarmCode, status));
		}

		/// <summary>
		/// Always replies with an NotImplemented error response keyed by the caller's context id,
		/// then logs a warning.
		/// </summary>
		public virtual void OnRpcReceived(string functionContextId, string functionIdentifier, string base64ParameterString)
		{
			// This should never happen on the client, but it might possibly happen on the controller. However, by
			// responding, we prevent the Traffic Server from dropping the command after a timeout. At the same time,
			// we provide information that will allow developers to properly attribute the bug, if it does occur.
			var responseObject = new RpcErrorResponse { Message = "RPC " + functionIdentifier + " from Trafic server not supported in client", StatusCode= System.Net.HttpStatusCode.NotImplemented};
			var response =
				BuildResponse(functionContextId, "RpcErrorResponse", responseObject);
			WriteMessage(response);

			ControllerLogger?.LogWarning("RPC " + functionIdentifier + " from Trafic server not supported in client");
		}

		/// <summary>
		/// BuildResponse builds a string RPC response from an RPC response object.
		/// </summary>
		/// <param name="functionContextId">RPC - the response context id (required - passed in as an RPC parameter)</param>
		/// <param name="responseName">the name of an RPC response object type defined in UnityWebService  (required - passed in as part of the RPC command)</param>
		/// <param name="responseObject">an RPC response object defined in UnityWebService (required - but may be an empty object)</param>
		/// <returns>
		/// Returns the RPC response built as a string.
		/// </returns>
		internal static string BuildResponse(string functionContextId, string responseName, object responseObject)
		{
			// The response object goes to JSON and then to Base64 of its UTF-8 bytes, so the
			// payload has no spaces and stays one space-separated field.
			var responseString = Base64Encode(JsonConvert.SerializeObject(responseObject));
			var response =
				"RPC-response " + functionContextId + " " + responseName + " " + responseString;
			return response;
		}
		private static string Base64Encode(string plainText)
		{
			var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
			return Convert.ToBase64String(plainTextBytes);
		}

		/// <summary>
		/// Clears the event cache before raising the event, so a handler that calls GetCachedEvents
		/// sees null and must fetch again.
		/// </summary>
		public virtual void OnEventReceived(DateTime timestamp, string subject, string text)
		{
			CachedEvents = null; // remove cache
			EventReceived?.Invoke(this, new EventReceivedEventArgs(timestamp, subject, text));
		}

		public class ClientDeviceConfigModifiedEventArgs : BaseEventArgs
		{
			public ClientDeviceConfigModifiedEventArgs(string operationId = null) : base(operationId)
			{
			}
		}

		public class ZoneEventModifiedEventArgs : BaseEventArgs
		{
			public TrafficServerClientLib.TrafficServer.ZoneEventUpdate ZoneEventUpdate { get; protected set; }

			public ZoneEventModifiedEventArgs(TrafficServerClientLib.TrafficServer.ZoneEventUpdate zoneEventUpdate, string operationId = null)
				: base(operationId)
			{
				ZoneEventUpdate = zoneEventUpdate;
			}
		}

		public class ZonePresenceModifiedEventArgs : BaseEventArgs
		{
			public TrafficServerClientLib.TrafficServer.ZonePresenceUpdate ZonePresenceUpdate { get; protected set; }

			public ZonePresenceModifiedEventArgs(TrafficServerClientLib.TrafficServer.ZonePresenceUpdate zonePresenceUpdate, string operationId = null)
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

			public NewProjectModifiedEventArgs(Guid projectId, DateTime newTimestamp, string operationId = null, int delayInSec = 0)
				: base(operationId)
			{
				ProjectId = projectId;
				DelayInSec = delayInSec;
				NewTimestamp = newTimestamp;
			}
		}

		public delegate void ClientDeviceConfigModifiedEventHandler(object sender, ClientDeviceConfigModifiedEventArgs e);

		public delegate void NewProjectModifiedEventHandler(object sender, NewProjectModifiedEventArgs e);

		public delegate void ZoneEventModifiedEventHandler(object sender, ZoneEventModifiedEventArgs e);

		public delegate void ZonePresenceModifiedEventHandler(object sender, ZonePresenceModifiedEventArgs e);

		public event ClientDeviceConfigModifiedEventHandler ClientDeviceConfigModified;

		/// <summary>
		/// Raises ClientDeviceConfigModified with the operation id of the message that triggered
		/// it.
		/// </summary>
		public virtual void OnClientDeviceConfigModified(string oprtationId) =>
			ClientDeviceConfigModified?.Invoke(this, new ClientDeviceConfigModifiedEventArgs(oprtationId));

		public event ZoneModifiedEventHandler ZoneModified;

		/// <summary>
		/// Expects "ZONE_MODIFIED &lt;zoneId&gt; &lt;timestamp&gt; &lt;changeType&gt;"; fields that
		/// fail to parse leave Guid.Empty, the default DateTime or 0 in the event args.
		/// </summary>
		public virtual void OnZoneModified(ControllerMessage message)
		{
			string[] pars = message.Value.ToUpperInvariant().Split(' ');

			var zoneId = Guid.Empty;
			Guid.TryParse(pars[1], out zoneId);

			DateTime.TryParse(pars[2], out var timeStamp);

			int.TryParse(pars[3], out var changeType);

			ZoneModified?.Invoke(this,
				new ZoneModifiedEventArgs(zoneId, changeType, timeStamp, message.Header.OperationId));
		}

		public event ZoneEventModifiedEventHandler ZoneEventModified;

		public virtual void OnZoneEventModified(ControllerMessage message)
		{
			ZoneEventModified?.Invoke(this,
				new ZoneEventModifiedEventArgs(ReadZoneUpdate<TrafficServerClientLib.TrafficServer.ZoneEventUpdate>(message),
					message.Header.OperationId));
		}

		public event ZonePresenceModifiedEventHandler ZonePresenceModified;

		public virtual void OnZonePresenceModified(ControllerMessage message)
		{
			ZonePresenceModified?.Invoke(this,
				new ZonePresenceModifiedEventArgs(ReadZoneUpdate<TrafficServerClientLib.TrafficServer.ZonePresenceUpdate>(message),
					message.Header.OperationId));
		}

		/// <summary>
		/// Expects the second space-separated field to be Base64 JSON; any failure, whether a
		/// missing field, bad Base64 or bad JSON, yields null instead of an exception.
		/// </summary>
		private static T ReadZoneUpdate<T>(ControllerMessage message) where T : class
		{
			try
			{
				var pars = message.Value.Split(' ');
				return JsonConvert.DeserializeObject<T>(Utils.Crypto.Crypt.Base64DecodeString(pars[1]));
			}
			catch
			{
				return null;
			}
		}

		public event NewProjectModifiedEventHandler NewProjectModified;

		/// <summary>
		/// Raises NewProjectModified only when both the project id and the timestamp parse; a
		/// timestamp whose kind is Local or Utc is normalized to UTC, and an unspecified one is
		/// kept as parsed.
		/// </summary>
		public virtual void OnProjectModified(ControllerMessage message)
		{
			string[] pars = message.Value.ToUpperInvariant().Split(' ');

			if(Guid.TryParse(pars[1], out var projectId) && DateTime.TryParse(pars[2], out var newTimestamp))
			{
				if(newTimestamp.Kind != DateTimeKind.Unspecified)
				{
					newTimestamp = newTimestamp.ToUniversalTime();
				}

				NewProjectModified?.Invoke(this,
					new NewProjectModifiedEventArgs(projectId, newTimestamp, message.Header.OperationId));
			}
		}

		/// <summary>
		/// The operation id of the message is made ambient for the whole parse, so logging and
		/// events raised below carry it.
		/// </summary>
		protected override async Task ParseMessageAsync(ControllerMessage message)
		{
			using (new DisposableOperationId(message.Header.OperationId))
			{
				if (message.Type == ControllerMessageType.Incoming)
				{
					ControllerLogger?.LogDebug("[" + ClientHash + "] <<<<< " + message.Value);
					// Prefix checks run on an upper-cased copy; branches that need the original
					// casing, such as DB:EVENT, ALARM and RPC, read message.Value instead.
					var value = message.Value.ToUpperInvariant();
					if (value == "WELCOME")
					{
						// On WELCOME the client asks for unicode and skips base parsing; the
						// server's "unicode on" reply then switches the encoding to UTF-8.
						WriteMessage("unicode on");
						return;
					}
					else if (value == "UNICODE ON")
					{
						Encoding = _utf8;
						return;
					}
					else if (value.StartsWith("LOGIN-TO "))
					{
						// The format is "LOGIN-TO <host> <status> [args]"; with fewer than two
						// words nothing happens and the message still goes on to base parsing.
						var p = value.Substring("LOGIN-TO ".Length).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						if (p.Length > 1)
						{
							switch (p[1])
							{
								case "OFFLINE":
									int secondsOffline = 0;
									if (p.Length > 2)
									{
										p[2].TryParseInvariantInt(out secondsOffline);
									}

									// For "LOGIN-TO H OFFLINE 90" the exception text gives the
									// time 90 seconds before now; a missing or bad count leaves 0,
									// which means now.
									await OnConnectionProblem(TimeSpan.FromMinutes(1), new Exception("Controller " + p[0] + " offline since " + DateTime.UtcNow.AddSeconds(-secondsOffline).ToMilitaryDateTime()));
									break;
								case "GOTO":
									if (p.Length > 2)
									{
										var host = p[2];
										// GOTO redirects the client to the host in the third word
										// and reconnects after one second; without that word the
										// message is ignored.
										Host = host;
										await OnConnectionProblem(TimeSpan.FromSeconds(1), null);
									}
									break;
								case "BAD-KARMA":
									await OnConnectionProblem(TimeSpan.FromMinutes(1), null);
									break;
								case "INVALID-TOKEN":
									// An invalid token waits ten minutes before retrying, longer
									// than the one minute used for every other failure status.
									await OnConnectionProblem(TimeSpan.FromMinutes(10), null);
									break;
								case "UNKNOWN":
									await OnConnectionProblem(TimeSpan.FromMinutes(1), null);
									break;
								case "INSUFFICIENT-ACCESS":
									await OnConnectionProblem(TimeSpan.FromMinutes(1), null);
									break;
								case "SUBSCRIPTION-EXPIRED":
									var eventArgs = new SubscriptionExpiredEventArgs(true, p[0] /*hostname*/);
									// Reports the expired subscription for the host in the first
									// word before scheduling the usual one-minute retry.
									ProjectData.Global.SignalSubscriptionExpired(eventArgs);
									await OnConnectionProblem(TimeSpan.FromMinutes(1), null);
									break;
								case "INVALID-CREDENTIALS":
									await OnConnectionProblem(TimeSpan.FromMinutes(1), null);
									break;
								case "NOT-AN-ADMIN":
									await OnConnectionProblem(TimeSpan.FromMinutes(1), null);
									break;
								case "FAILED":
									// Everything after the status word is rejoined as the failure
									// reason.
									var reason = string.Join(" ", p.Skip(2));
									await OnConnectionProblem(TimeSpan.FromMinutes(1), new Exception(reason));
									break;
							}
						}
					}
					else if (value.StartsWith("DB:EVENT,", StringComparison.Ordinal))
					{
						var result = new List<object>();
						// Parsing starts just past the prefix on the original text. Quoted fields
						// are strings; unquoted fields become DateTime for "<t>" or "<t>U" values
						// and null otherwise.
						int offset = "DB:EVENT,".Length;
						while (offset < message.Value.Length)
						{
							if (message.Value[offset] == '\'')
							{
								offset++;
								var quoteOffset = offset;
								while (quoteOffset < message.Value.Length)
								{
									// A quote ends the field only when a comma or the end of the
									// line follows it, so quotes inside the text survive.
									if (message.Value[quoteOffset] == '\'' && (quoteOffset + 1 >= message.Value.Length || message.Value[quoteOffset + 1] == ','))
									{
										break;
									}

									quoteOffset++;
								}

								result.Add(message.Value.Substring(offset, quoteOffset - offset));
								// Skips the closing quote and the comma that follows it.
								offset = quoteOffset + 2;
							}
							else
							{
								var delimitOffset = message.Value.IndexOf(',', offset);
								var slice = message.Value.Substring(offset, (delimitOffset != -1 ? delimitOffset : message.Value.Length) - offset);

								if (slice.StartsWith("<t>"))
								{
									long value2;

									if (slice.Length>3 && slice[3]=='U')
									{
										// utc timestamp
										if (long.TryParse(slice.Substring(4), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value2))
										{
											// For "<t>U60" this adds 60 seconds to the UTC epoch
											// and converts the result to local time; a number that
											// does not parse adds null.
											result.Add(_nineteenEightyUtc.AddSeconds(value2).ToLocalTime());
										}
										else
										{
											result.Add(null);
										}
									}
									else
									{
										if (long.TryParse(slice.Substring(3), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value2))
										{
											result.Add(_nineteenEighty.AddSeconds(value2));
										}
										else
										{
											result.Add(null);
										}
									}
								}
								else
								{
									result.Add(null);
								}

								// The last unquoted field has no comma after it, so the loop ends
								// here.
								if (delimitOffset == -1)
								{
									break;
								}

								offset = delimitOffset + 1;
							}
						}

						// Only an event with a leading DateTime followed by two strings is raised;
						// other shapes are dropped silently.
						if (result.Count >= 3 && result[0] is DateTime && result[1] is string && result[2] is string)
						{
							OnEventReceived((DateTime)result[0], (string)result[1], (string)result[2]);
						}
					}
					else if (value.StartsWith("PROJECT_MODIFIED ", StringComparison.Ordinal))
					{
						// Any project-modified notice resets the profile error flag, even one that
						// fails to parse below.
						ProfileErrorReported = false;

						var values = value.Split(' ');
						if (values.Length > 2 && Guid.TryParse(values[1], out var newProjectId) && DateTime.TryParse(values[2], out var newTimestamp))
						{
							if (newTimestamp.Kind != DateTimeKind.Unspecified)
							{
								newTimestamp = newTimestamp.ToUniversalTime();
							}

							var currentTimestamp = ProjectData.Global.ProjectModifiedTimestamp;
							// Both timestamps are cut to whole seconds, so 12.750 s and 12.000 s
							// in the same second count as equal and the notice is ignored.
							long newTimeStamp2 = newTimestamp.Ticks / TimeSpan.TicksPerSecond;
							long currentTimestamp2 = currentTimestamp.Ticks / TimeSpan.TicksPerSecond;

							// An oddity came to light: Socket timestamp has thousandths digits, but canonical timestamp just has seconds, so what we're
							// getting here is a minor variation between the same timestamp.
							if (newTimeStamp2 != currentTimestamp2)
							{
								// Notices for a project other than the loaded one update nothing.
								if (newProjectId == ProjectData.Global.Project?.Id)
								{
									// Don't ignore repeats here, as we may get this message once, and then a second time in
									// response to querying about it. The second time around will have the same timestamp, but
									// it will still be news to us, and we must respond.
									ProjectData.Global.ProjectModifiedTimestamp = newTimestamp;

									// The event args carry the previous timestamp, read before the
									// new one was stored.
									var modifiedArgs = new ProjectModifiedEventArgs(currentTimestamp, message.Header.OperationId);

									// The rehash runs as a background task, so the next line runs
									// without waiting for it.
									AsyncHelper.RunBackgroundTask(async () => await ProjectData.Global.RehashAsync(modifiedArgs), true);

									CleanClientAfterRehash();
								}
							}

							// A parsed notice never reaches base parsing; one that fails to parse
							// falls through to it.
							return;
						}
					}
					else if (value.StartsWith("RESTORED_FINISHED", StringComparison.Ordinal))
					{
						AsyncHelper.RunBackgroundTask(
							() => ProjectData.Global.NewProfileAsync(message).ConfigureAwait(false), true);
						return;
					}
					else if (value.StartsWith("CLIENT_DEVICE_CONFIG_MODIFIED", StringComparison.Ordinal))
					{
						ProjectData.Global.SignalClientDeviceConfigModified(message.Header.OperationId);
						return;
					}
					else if (value.StartsWith("ZONE_MODIFIED", StringComparison.Ordinal))
					{
						// Needs at least four words; otherwise the message is consumed without
						// signalling.
						var splitvalue = value.Split(' ');
						if (splitvalue.Length > 3)
						{
							Guid.TryParse(splitvalue[1], out var zoneId);
							DateTime.TryParse(splitvalue[2], out var lastModified);
							int.TryParse(splitvalue[3], out var fccId);
							ProjectData.Global.SignalClientDeviceZoneModified(new ZoneModifiedEventArgs(zoneId, fccId, lastModified, message.Header.OperationId));
						}
						return;
					}

					else if (value.StartsWith("ALARM ", StringComparison.Ordinal))
					{
						// Empty words from repeated spaces are removed, so "ALARM  1 <guid> 2 3"
						// still yields four fields.
						var words =
							message.Value.Substring("ALARM ".Length).Split(' ').Where(p => !String.IsNullOrWhiteSpace(p))
								.ToList();
						if (words.Count >= 4)
						{
							if (words[0].TryParseInvariantInt(out var guidType) &&
							    Guid.TryParse(words[1], out var guid) &&
							    words[2].TryParseInvariantInt(out var alarmCode) &&
							    words[3].TryParseInvariantInt(out var status))
							{
								// The integers are cast to the enums directly, with no check that
								// they are defined values.
								OnAlarmReceived((GuidType) guidType, guid, (AlarmTypeCodes) alarmCode,
									(AlarmStateCodes) status);
							}
						}
					}
					else if (value.StartsWith("RPC ", StringComparison.Ordinal))
					{
						// Splitting on single spaces keeps the fields in position: context id,
						// function id, then the Base64 parameter string.
						var words =
							message.Value.Split(' ').ToList(); // Preserve whitespace to make building base64 easier.;
						if (words.Count > 3)
						{
							var guid = words[1];
							var functionId = words[2];
							var paramStr = words[3];
							OnRpcReceived(guid, functionId, paramStr);
						}
					}
					else if ( value.StartsWith( nameof(NudgeEventChangedNotification).ToUpper(), StringComparison.Ordinal ) )
					{
						// Nudge notifications reuse the event path with the current local time and
						// the raw message as text, which also clears the event cache.
						OnEventReceived( DateTime.Now, nameof(NudgeEventChangedNotification) + " " + message.Header.OperationId, message.Value );
					}
				}

				// Every branch that did not return above also passes the message to the base
				// client.
				await base.ParseMessageAsync(message).ConfigureAwait(false);
			}
		}

		protected override string GetPingMessage()
		{
			return "GIMME PONG " + PingGuid;
		}

		private Timer _pingTimeout;

		/// <summary>
		/// The timer is created once and reused across restarts; removing the handler before adding
		/// it keeps a single subscription after repeated starts.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			if (_pingTimeout == null)
			{
				// No period is set, so the timer fires at most once per reset and reconnects at
				// once with a ping-timeout error.
				_pingTimeout = new Timer(async state => await OnConnectionProblem(TimeSpan.Zero, new Exception("Ping Timeout!")));
			}
			PingReply -= ResetPingTimer;
			PingReply += ResetPingTimer;
			ResetPingTimer(new TimeSpan(0));
		}

		/// <summary>
		/// Each reply pushes the deadline out again; if PingPeriod were 20 s, the deadline would be
		/// 50 s after the last reply.
		/// </summary>
		private void ResetPingTimer(TimeSpan latency)
		{
			// in a perfect world, we'd like a timeout equal to ControllerClient.PingPeriod =
			// 2 pings if no reply: one in PingPeriod, one in another 25%
			// throw in another 25% to provide early warning/lag indication.  The Failure
			// Window provides an early warning.
			_pingTimeout.Change(new TimeSpan((long)(ControllerClient.PingPeriod.Ticks * 2.5)), Timeout.InfiniteTimeSpan);
		}

		public override void Disconnect()
		{
			base.Disconnect();
			// Disables the timer so a disconnected client does not raise a ping timeout later.
			_pingTimeout?.Change(-1, -1);
			PingReply -= ResetPingTimer;
		}

		#endregion CClient Overrides


		/// <summary>
		/// Optional coordinates sent inside device-state messages; any axis may be null.
		/// </summary>
		public class Position
		{
			public double? X { get; }
			public double? Y { get; }
			public double? Z { get; }
			public Position(double? x, double? y, double? z)
			{
				X = x;
				Y = y;
				Z = z;
			}
		}

		/// <summary>
		/// Dictionary.Add throws when the properties already contain either key, so each telemetry
		/// object can pass through here once.
		/// </summary>
		public void WriteTelemetry(Telemetry telemetry)
		{

			if (telemetry.Properties == null)
			{
				telemetry.Properties = new Dictionary<string, string>();
			}

			telemetry.Properties.Add("Device time utc", DateTime.UtcNow.ToString());
			telemetry.Properties.Add("Local Ip Address", IpHelper.GetLocalIpAddress());

			// Sends the telemetry as one line: the command word and the Base64 of its UTF-8 JSON.
			WriteMessage("telemetry " + Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(telemetry))));
		}

		public async Task WriteDeviceStateChangedAsync(Guid deviceId, int? batteryLevel, int? signalStrength, Guid? zoneId = null, Position position = null)
		{
			// Yielding first makes the write happen on a continuation after the caller gets the
			// task back.
			await Task.Yield();
			// The JSON nests the zone id and position under a position object, beside the device
			// id, UTC time, battery and signal values.
			WriteMessage("device_state_changed " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
				JsonConvert.SerializeObject(new
				{
					deviceId,
					timestamp = DateTime.UtcNow,
					batteryLevel,
					signalStrength,
					position = new
					{
						zoneId,
						position
					}
				}))));
		}
	}
}
