using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Veltelio
{
    public class SetupHue
    {
        private MultiplexingControllerClient _client;
        private string _userId;

        /// <summary>
        /// Initializes an instance of the <see cref="SetupHue"/> class
        /// </summary>
        public SetupHue(MultiplexingControllerClient client)
        {
            // Set before the client is assigned, and the setter's fetch only runs for a non-empty
            // id, so no request is sent here.
            UserId = string.Empty;

            _client = client;
            _client.DeviceDiscovery += OnDeviceDiscovery;
            _client.HueResponse += OnHueResponseMsg;

            HueGateways = new List<HueGateway>();
            HueScenes = new List<HueScene>();
            HueGroups = new List<HueGroup>();
        }

        public bool IsFiredOnce { get; set; }
        /// <summary>
        /// Gets the collection of discovered Hue gateways.
        /// </summary>
        public List<HueGateway> HueGateways { get; set; }

        /// <summary>
        /// Gets the collection of discovered Hue scenes.
        /// </summary>
        public List<HueScene> HueScenes { get; set; }

        public bool HasScenes
        {
            get
            {
                return HueGateways?.Count > 0 && HueScenes?.Count > 0;
            }
        }

        /// <summary>
        /// Gets the collection of discovered Hue groups.
        /// </summary>
        public List<HueGroup> HueGroups { get; set; }

        public bool HasGroups
        {
            get
            {
                return HueGateways?.Count > 0 && HueGroups?.Count > 0;
            }
        }

        public bool HasScenesAndGroups
        {
            get
            {
                return HasScenes && HasGroups;
            }

        }

        internal void Clear()
        {
            HueGateways?.Clear();
            HueScenes?.Clear();
            HueGroups?.Clear();

            UserId = string.Empty;
            Deinit();
        }

        /// <summary>
        /// <c>true</c> if any gateway has been discovered.
        /// </summary>
        public bool HasGateways
        {
            get
            {
                return HueGateways?.Count > 0;
            }
        }

        public string UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                if (HasUserId())
                    TryGetHueScenes();
            }
        }

        /// <summary>
        /// <c>true</c> once scenes have been arranged by rooms.
        /// </summary>
        public bool HasArrangedGroups { get; private set; }

        /// <summary>
        /// Occured when Hue message has been discovered on the network. 
        /// </summary>
        public event HueEventHandler HueDiscovery;
        void OnHueDiscovery()
        {
            HueDiscovery?.Invoke(this);
        }

        /// <summary>
        /// Occured when Hue message response.
        /// </summary>
        public event HueResponseEventHandler HueResponse;
        void OnHueResponse(ControllerClient.HueResponseEventArgs e)
        {
            HueResponse?.Invoke(this, e);
        }

        public void UpdateClient(MultiplexingControllerClient client)
        {
            // Detaches handlers from the previous client first, so events are not received twice
            // after the client is swapped.
            Deinit();

            _client = client;
            _client.DeviceDiscovery += OnDeviceDiscovery;
            _client.HueResponse += OnHueResponseMsg;
        }

        /// <summary>
        /// Unsubscribes from the client events.
        /// </summary>
        public void Deinit()
        {
            if (_client != null)
            {
                _client.DeviceDiscovery -= OnDeviceDiscovery;
                _client.HueResponse -= OnHueResponseMsg;
            }
        }

        /// <summary>
        /// Registers new user on hub, should be called only once.
        /// </summary>
        public void RegisterNewUser()
        {
            try
            {
                // Unique device id and as username for request.
                var appId = "Veltelio:" + Guid.NewGuid().ToString().Replace("-", "");
                // The returned task is not awaited, so the catch only sees exceptions thrown
                // synchronously. The reply arrives later through OnHueResponseMsg and
                // ParseResponse.
                HueCreateNewUser(appId).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Gets Hue Scenes and Groups
        /// </summary>
        public void GetHueScenes()
        {
            try
            {
                GetHueScenes(UserId).ConfigureAwait(false);
                GetHueGroups(UserId).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Recalls the Hue scene with id.
        /// </summary>
        /// <param name="sceneId">the Hue sceneId</param>
        /// <param name="groupId">the Hue groupId</param>
        public void RecallHueScene(string sceneId, string groupId = null)
        {
            if (!HasUserId())
                return;

            try
            {
                RecallHueScene(UserId, sceneId, groupId).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Parses the Hue related messages received by the controller
        /// </summary>
        /// <param name="controllerMessage"></param>
        /// <returns>the parsed result and if there was a success on get userId then the message that contains userId</returns>
        public static Tuple<HueParseResult, string> ParseResponse(string controllerMessage)
        {
            // Defaults to SomethingWrong with an empty payload, so every early return and any
            // message that matches no pattern reports failure.
            Tuple<HueParseResult, string> result = Tuple.Create(HueParseResult.SomethingWrong, string.Empty);
            // Backslashes are stripped before matching, so the patterns below can be written
            // against unescaped JSON quotes.
            string jsonResponse = controllerMessage.Replace("\\", ""); // we don't need escape characters.

            // find msg start HueResponse
            int index = jsonResponse.IndexOf("HueResponse ", StringComparison.OrdinalIgnoreCase);
            // Messages without the "HueResponse " marker are not Hue replies and are rejected
            // before any pattern is tried.
            if (index == -1)
            {
                return result;
            }

            // find if button is not pressed
            var errorPattern = "\"error\":{\"type\":101";
            // The order of checks matters: the link-button error is tested before success, so a
            // reply that holds both is reported as PressLinkButton.
            index = jsonResponse.IndexOf(errorPattern, StringComparison.OrdinalIgnoreCase);
            if (index != -1)
            {
                return Tuple.Create(HueParseResult.PressLinkButton, string.Empty);
            }

            // find if success and get uuid
            var successPattern = "\"success\":{\"username\":\"";
            index = jsonResponse.IndexOf(successPattern, StringComparison.OrdinalIgnoreCase);
            if (index != -1)
            {
                // The username starts right after the opening quote of the success pattern.
                var sidx = index + successPattern.Length;
                // The search for the closing quote begins five characters past the start, so a
                // username shorter than five characters would be cut at a later quote or not
                // found.
                var lidx = jsonResponse.IndexOf("\"", sidx + 5/* 5 is a magic number to find 2nd */, StringComparison.OrdinalIgnoreCase);
                if (lidx == -1)
                {
                    return result;
                }

                // For example, with sidx 40 and the closing quote at 72, the username is 32
                // characters long.
                var len = lidx - sidx;
                var uuid = jsonResponse.Substring(sidx, len);
                return Tuple.Create(HueParseResult.SuccessUserId, uuid);
            }
            
            // find if success and get groups
            var groupPattern = "\"type\":\"Room\"";
            // Groups are detected by a "Room" type anywhere in the reply, and this is checked
            // before scenes, so a reply with both is treated as groups.
            index = jsonResponse.IndexOf(groupPattern, StringComparison.OrdinalIgnoreCase);
            if (index != -1)
            {
                // The payload runs from the first brace to the end of the message, so any trailing
                // text is passed on to the JSON parser.
                var sidx = jsonResponse.IndexOf("{", StringComparison.OrdinalIgnoreCase);
                if (sidx == -1)
                {
                    return result;
                }
                
                var len = jsonResponse.Length - sidx;
                var jsonGroups = jsonResponse.Substring(sidx, len);
                return Tuple.Create(HueParseResult.SuccessGroups, jsonGroups);
            }
         
            // find if success and get scenes
            var scenesPattern = "\"owner\":";
            // Scene replies are recognised only by an "owner" key. Group replies were already
            // ruled out above.
            index = jsonResponse.IndexOf(scenesPattern, StringComparison.OrdinalIgnoreCase);
            if (index != -1)
            {
                var sidx = jsonResponse.IndexOf("{", StringComparison.OrdinalIgnoreCase);
                if (sidx == -1)
                {
                    return result;
                }

                var len = jsonResponse.Length - sidx;
                var jsonScenes = jsonResponse.Substring(sidx, len);
                return Tuple.Create(HueParseResult.SuccessScenes, jsonScenes);
            }
            return result;
        }

        /// <summary>
        /// Parses the json scene and appends in HueScenes member
        /// </summary>
        /// <param name="jsonScenes"></param>
        public void ParseScenes(string jsonScenes)
        {
            try
            {
                // Keys of the returned object are the scene ids. They are copied onto each value
                // because the JSON body does not carry them.
                var hubScenes = JsonConvert.DeserializeObject<Dictionary<string, HueScene>>(jsonScenes);
                foreach (KeyValuePair<string, HueScene> item in hubScenes)
                {
                    item.Value.SceneId = item.Key;
                    // Api returns multiple same scene for a owner, so we just add one.
                    if (!HueScenes.Any(h => h.SceneId == item.Key))
                    {
                        HueScenes.Add(item.Value);
                    }
                }

                // Arranging runs after every scene or group reply, because the two replies can
                // arrive in either order. It does nothing until both lists are filled.
                TryToArrangeScenesByZones();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Parses the json groups and appends in <see cref="HueGroups"/> member.
        /// </summary>
        /// <param name="jsonGroups"></param>
        public void ParseGroups(string jsonGroups)
        {
            try
            {
                // Keys are the group ids and are stamped onto each group, as with scenes.
                var hubGroups = JsonConvert.DeserializeObject<Dictionary<string, HueGroup>>(jsonGroups);
                foreach (KeyValuePair<string, HueGroup> item in hubGroups)
                {
                    item.Value.GroupId = item.Key;
                    // Api returns multiple same scene or group for a owner, so we just add one.
                    if (!HueGroups.Any(h => h.GroupId == item.Key))
                    {
                        HueGroups.Add(item.Value);
                    }
                }
                TryToArrangeScenesByZones();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Gets the Hue scenes by zone name.
        /// </summary>
        /// <param name="name">The zone name</param>
        /// <returns>Returns Hue scene list by zone name if it could arranged, if scene doesn't exist returns null.</returns>
        public List<HueScene> GetScenesForZoneName(string name)
        {
            // Lookups return null until gateways, scenes and groups are all present, so callers
            // cannot tell an unknown name from data that has not loaded yet.
            if (!HasScenesAndGroups)
                return null;

            var zone = GetZoneByName(name);
            if (zone == null)
                return null;

            return zone.Scenes;
        }

        /// <summary>
        /// Gets Hue zone id by zone name.
        /// </summary>
        /// <param name="name">The zone name</param>
        /// <returns>Returns zone id</returns>
        public string GetZoneIdForZoneName(string name)
        {
            if (!HasScenesAndGroups)
                return null;

            var zone = GetZoneByName(name);
            if (zone == null)
                return null;

            return zone.GroupId;
        }

        /// <summary>
        /// Sends a request to gateway that requests show Hue modules.
        /// </summary>
        /// <returns>Task item</returns>
        public async Task ShowHueModulesAsync()
        {
            await _client?.WriteMessageAsync("d_hue");
        }

        /// <summary>
        /// Sends a request for create new user to gateway
        /// </summary>
        /// <param name="userName">will be included unique user name</param>
        /// <returns></returns>
        public async Task HueCreateNewUser(string userName)
        {
            // Requests always go to the first gateway, and its Uuid is sent where the message
            // format expects the gateway address. With no gateways FirstOrDefault yields null and
            // this line throws.
            var gatewayIP = HueGateways.FirstOrDefault().Uuid;

            // Builds a quoted, escaped JSON body, for example "{\"devicetype\":\"Veltelio:abc\"}",
            // because the controller takes it as one quoted token.
            var data = "\"{\\\"devicetype\\\":\\\"" + userName + "\\\"}\"";
            var message = "hue_request POST " + gatewayIP + " api/ " + data;

            await _client?.WriteMessageAsync(message);
        }

        /// <summary>
        /// Sends a request for get all scenes produced by user to gateway
        /// </summary>
        /// <param name="userId">the Hue user</param>
        /// <returns></returns>
        public async Task GetHueScenes(string userId)
        {
            var gatewayIP = HueGateways.FirstOrDefault().Uuid;

            // A GET has no body, so an empty quoted token is appended to keep the message shape
            // the same as for POST and PUT.
            var data = @" """"";
            var message = "hue_request GET " + gatewayIP + " api/" + userId + "/scenes" + data;

            await _client?.WriteMessageAsync(message);
        }

        /// <summary>
        /// Sends a request for get all groups(rooms) produced by user to gateway
        /// </summary>
        /// <param name="userId">the Hue user</param>
        /// <returns></returns>
        public async Task GetHueGroups(string userId)
        {
            var gatewayIP = HueGateways.FirstOrDefault().Uuid;

            var data = @" """"";
            var message = "hue_request GET " + gatewayIP + " api/" + userId + "/groups" + data;

            await _client?.WriteMessageAsync(message);
        }

        /// <summary>
        /// Sends a request for recall the scene to gateway with Hue user
        /// </summary>
        /// <param name="userId">the Hue user</param>
        /// <param name="sceneId">the Hue scene</param>
        /// <param name="groupId">optional the Hue group</param>
        /// <returns></returns>
        public async Task RecallHueScene(string userId, string sceneId, string groupId = null)
        {
            // Group "0" is used when no group is given, so the scene is applied through that
            // group.
            if (string.IsNullOrEmpty(groupId))
                groupId = "0";

            var gatewayIP = HueGateways.FirstOrDefault().Uuid;
            var data = "\"{\\\"scene\\\":\\\"" + sceneId + "\\\"}\"";
            var message = "hue_request PUT " + gatewayIP + " api/" + userId + "/groups/" + groupId + "/action " + data;

            await _client?.WriteMessageAsync(message);
        }

        void OnHueResponseMsg(object sender, ControllerClient.HueResponseEventArgs e)
        {
			// Responses are forwarded only once a gateway is known, so replies that arrive before
			// discovery are dropped.
			if (HueGateways.Count > 0)
				OnHueResponse(e);
		}

        /// <summary>
        /// Invoked when a new device is discovered on the network.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="args">The event data.</param>
        void OnDeviceDiscovery(object sender, ControllerClient.DeviceDiscoveryEventArgs args)
        {
            var controllerMessage = args.ControllerMessage.Value;

            // Only Hue gateway discoveries are handled. The HueDiscovery event fires on every such
            // message once at least one gateway is known, not only for new ones.
            if (args.DiscoveredDeviceType == DiscoveredDeviceType.HueGateway)
                AddOrUpdate(controllerMessage);
            else
                return;

            if (HueGateways.Count > 0)
                OnHueDiscovery();
        }

        /// <summary>
        /// Gets Hue group by name, searches the zones which have "Room" type
        /// </summary>
        /// <param name="zoneName">Hue zone name</param>
        private HueGroup GetZoneByName(string zoneName)
        {
            // Only groups of type "Room" count as zones, and the name match ignores case. The
            // first match wins if names repeat.
            return HueGroups.Where(g => g.Name.Equals(zoneName, StringComparison.OrdinalIgnoreCase) && g.Type.Equals("Room", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Try to make arrange scenes by Hue groups and scenes.
        /// </summary>
        private void TryToArrangeScenesByZones()
        {
            if (!HasScenes || !HasGroups)
                return;

            // Each room gets every scene that shares at least one light with it, so a scene can
            // appear in several rooms.
            var groups = HueGroups.Where(g => g.Type.Equals("Room", StringComparison.OrdinalIgnoreCase)).ToList();
            for (int i = 0; i < groups.Count(); i++)
            {
                groups[i].Scenes = HueScenes.Where(s => s.Lights.Intersect(groups[i].Lights).Any()).ToList();
            }

            HasArrangedGroups = true;
        }

        /// <summary>
        /// Try to get Hue scenes
        /// </summary>
        private void TryGetHueScenes()
        {
            // Scenes are fetched only when a gateway is known and no scenes are loaded yet.
            // Setting UserId again after a load does not refetch them.
            if (HasGateways && !HasScenes)
                HueSetupGetScenesAsync();
        }

        /// <summary>
        /// Checks if UserId <c>true/false</c>
        /// </summary>
        /// <returns></returns>
        private bool HasUserId()
        {
            if (string.IsNullOrEmpty(UserId))
                return false;

            return true;
        }

        /// <summary>
        /// Gets Hue scenes
        /// </summary>
        private void HueSetupGetScenesAsync()
        {
            if (!HasGateways || !HasUserId())
                return;

            GetHueScenes();
        }

        /// <summary>
        /// Adds a device to the list of devices on first discovery, or updates the existing device based on its ID.
        /// </summary>
        /// <param name="raw">hue response message that has been sent from gateway. May be double type as *Hue 127.0.0.1 BridgeID*.</param>
        void AddOrUpdate(string raw)
        {
            // eg. *Hue IP=192.168.1.101 BridgeID=001788FFFE23BFC1

            var messages = raw.Split(' ').ToList();
            int count = messages.Count();

            // A message may hold several "Hue IP=.. BridgeID=.." records. Each needs two more
            // tokens after "Hue", or it is skipped.
            for (int i = 0; i < count; i++)
            {
                if (messages[i].Equals("HUE", StringComparison.CurrentCultureIgnoreCase) && (i + 2) < count)
                {
                    var ip = messages[i + 1].Split('=');
                    var uuid = messages[i + 2].Split('=');

                    // IP=192.168.1.101 or BridgeID=001788FFFE23BFC1
                    if (ip.Count() == 2 && uuid.Count() == 2)
                    {
                        // We try to check if gateway was added.
                        int index = HueGateways.FindIndex(p => p.Uuid == uuid[1]);
                        // Gateways are keyed by BridgeID, so rediscovering one updates its IP
                        // instead of adding a duplicate.
                        if (index >= 0)
                        {
                            HueGateways[index].IP = ip[1];
                        }
                        else
                        {
                            HueGateways.Add(new HueGateway { IP = ip[1], Uuid = uuid[1] });
                        }
                    }

                    // Together with the loop increment this skips four tokens, so the next "Hue"
                    // is expected right after the BridgeID token.
                    i += 3;
                }
            }
        }

        public delegate void HueEventHandler(object sender);

        public delegate void HueResponseEventHandler(object sender, ControllerClient.HueResponseEventArgs e);
    }
}
