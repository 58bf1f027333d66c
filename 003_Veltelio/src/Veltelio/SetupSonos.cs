/*
 * Binds players found on the local network to zones in a downloaded project setup. Discovery
 * messages from the MultiplexingControllerClient reach OnDeviceDiscovery and are parsed into
 * Players by AddOrUpdate. They are then matched against the setup's media devices through the
 * player uuid stored as a function command, and players left without a zone form UnboundPlayers.
 * Add, update and remove methods edit Setup.MediaDevices in memory and then upload the whole
 * setup, while the ISonosDelegate is told about found devices, saves and errors. The editing and
 * lookup methods return early while Setup is null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    public class SetupSonos : SetupProject
    {
        private MultiplexingControllerClient _client;

        public SetupSonos(MultiplexingControllerClient client, ISonosDelegate sonosDelegate)
        {
            _client = client;
            // Subscribing in the constructor means discovery messages update Players from
            // construction on, even before any setup is fetched.
            _client.DeviceDiscovery += OnDeviceDiscovery;
            Delegate = sonosDelegate;
            Players = new List<SonosPlayer>();
        }
        public ISonosDelegate Delegate { get; set; }
        public List<SonosPlayer> Players { get; set; } // All available sonos players found on network
        public List<SonosPlayer> UnboundPlayers
        {
            get
            {
             // The list is recomputed on every access and ordered by Uuid, so an index into it, as
             // used by PlaySoundOnUnboundSonos, stays valid only while Players and their zones are
             // unchanged.
             return Players.Where(p => p.IsEmpty()).OrderBy(p => p.Uuid).ToList();
            }
        }

        /// <summary>
        /// Turns discovery on and then asks the client to list modules. Failures are only written
        /// to the console, so callers never see them.
        /// </summary>
        public async Task StartDiscovery()
        {
            try
            {
                await _client?.SetEnableSonosDiscoveryAsync(true);
                await _client?.ShowSonosModulesAsync();
            }
            catch (Exception e)
            {
              Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Wraps the base fetch so that, once the setup arrives, discovered players are matched to
        /// it and the delegate learns whether unbound players remain. If none remain, the caller's
        /// completion receives a synthesized 404 ApiException even though the download worked.
        /// </summary>
        public override async Task GetProjectSetupAsync(Project project, Token token, Action<Veltelio.UnityWebService.Client.ApiException> completion = null)
        {
            if(token == null)
            {
                return;
            }
            try
            {
                await base.GetProjectSetupAsync(project, token, (e) => {
                    Veltelio.UnityWebService.Client.ApiException returnValue = e;

                    if (e == null)
                    {
                        TryToMatchDevices(Setup.MediaDevices);
                        if (UnboundPlayers.Count > 0 && Setup != null)
                        {
                            Delegate?.DevicesFound();
                        }
                        else if (UnboundPlayers.Count == 0 && Setup != null)
                        {
                            Delegate?.DevicesNotFound();
                            returnValue = new Veltelio.UnityWebService.Client.ApiException("Not Found", (int)System.Net.HttpStatusCode.NotFound, "", null, null);
                        }
                    }
                    else
                    {
                        // A 403 from the service is reported as NoAccessError; every other service
                        // error goes to OtherError.
                        if(e.StatusCode == (int)System.Net.HttpStatusCode.Forbidden)
                        {
                            Delegate?.NoAccessError();
                        }
                        else
                        {
                            Delegate?.OtherError(e);
                        }
                    }
                   completion?.Invoke(returnValue);
                     
                }).ConfigureAwait(false);       
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Binds a player to a zone by reusing the media device whose functions hold the player's
        /// Uuid as a command. If there is none, a new device is appended with that Uuid as its only
        /// command; with 2 devices already present, the new one sits at index 2. The selected
        /// channels are then added and the setup is uploaded.
        /// </summary>
        public void AddDeviceToMedia(Token token, Project project, SonosPlayer player, Zone zone, List<RadioChannel> selectedChannels, Action<Veltelio.UnityWebService.Client.ApiException> completion = null)
        {
            if (Setup == null)
            {
                return;
            }
            var media = Setup.MediaDevices;
            // Check if found in media (existing)
            var foundMediaIndex = FindIndexInMedia(Setup.MediaDevices, player.Uuid);
            if (foundMediaIndex == -1)
            {
                // New device found in media
                var newSonosMedia = new MediaDeviceDto();
                newSonosMedia.MediaDeviceId = new VeltelioGuid() { Id = Guid.NewGuid(), IsNew = true };
                newSonosMedia.Name = "SONOS";
                newSonosMedia.MediaType = MediaType.SONOS;
                newSonosMedia.Functions = new List<MediaFunctionDto>();
                newSonosMedia.Functions.Add(new MediaFunctionDto()
                {
                    MediaFunctionId = new UnityWebService.Client.VeltelioGuid() { Id = Guid.NewGuid(), IsNew = true },
                    Command = player.Uuid
                });
                newSonosMedia.ZoneId = zone.Id;
                media.Add(newSonosMedia);
                foundMediaIndex = media.Count() - 1;
            }
            else
            {
               media[foundMediaIndex].ZoneId = zone.Id;
            }

            AddChannelsToMedia(foundMediaIndex, selectedChannels);

            // The upload starts without being awaited, so this method returns before the server
            // answers, and results arrive through completion and the delegate.
            UpdateMediaToServer(project.Id, token, completion).ConfigureAwait(false);
        }

        /// <summary>
        /// Moves the media device found under oldZoneId to zone.Id and appends the selected
        /// channels. If no device has oldZoneId, nothing is changed, uploaded or reported.
        /// </summary>
        public void UpdateDeviceByZoneIdInMedia(Token token, Project project, Guid oldZoneId, Zone zone, List<RadioChannel> selectedChannels, Action<Veltelio.UnityWebService.Client.ApiException> completion = null)
        {
            if (Setup == null)
            {
                return;
            }
            var media = Setup.MediaDevices;
            // Check if found in media (existing)
            var foundMediaIndex = FindIndexInMediaByZoneId(Setup.MediaDevices, oldZoneId);
            if (foundMediaIndex >= 0)
            {
                media[foundMediaIndex].ZoneId = zone.Id;
            }
            else {
                return;
            }
            AddChannelsToMedia(foundMediaIndex, selectedChannels);

            UpdateMediaToServer(project.Id, token, completion).ConfigureAwait(false);
            
        }

        /// <summary>
        /// Removing the device also resets ZoneId on every player in that zone, so those players
        /// reappear in UnboundPlayers. When no device matches, completion is never called.
        /// </summary>
        public void RemoveDeviceFromMedia(Project project, Token token, Guid zoneId, Action<Veltelio.UnityWebService.Client.ApiException> completion = null)
        {
            if (Setup == null)
            {
                return;
            }
            var media = Setup.MediaDevices;
            var foundMediaIndex = FindIndexInMediaByZoneId(Setup.MediaDevices, zoneId);
            if (foundMediaIndex >= 0)
            {
                media.RemoveAt(foundMediaIndex);
                Players.FindAll(x => x.ZoneId == zoneId).ForEach(x => x.ZoneId = Guid.Empty);
            }
            else
            {
                return;
            }

            UpdateMediaToServer(project.Id, token, completion).ConfigureAwait(false);
        }

        #region Events
        /// <summary>
        /// Discovery types other than players are ignored. For player messages the list is updated
        /// and matched again, but the delegate is notified only once a setup exists.
        /// </summary>
        public void OnDeviceDiscovery(object sender, ControllerClient.DeviceDiscoveryEventArgs e)
        {
            string message = e.ControllerMessage.Value;
            var discoverableDeviceType = e.DiscoveredDeviceType;
            if (discoverableDeviceType == DiscoveredDeviceType.Sonos)
            {
                AddOrUpdate(message);
            }
            else
            {
                return;
            }

            TryToMatchDevices(Setup?.MediaDevices);
            if (UnboundPlayers.Count > 0 && Setup != null)
            {
                Delegate?.DevicesFound();
            }
            else if (UnboundPlayers.Count == 0 && Setup != null)
            {
                Delegate?.DevicesNotFound();
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Sends two commands for the unbound player at that index: one that plays a doorbell file
        /// served from the controller's local IP, then Play. An index at or above the list count
        /// does nothing.
        /// </summary>
        public async Task PlaySoundOnUnboundSonos(int indexOfPlayer, Project project)
        {
            if (Setup == null)
            {
                return;
            }
            if (indexOfPlayer < UnboundPlayers.Count)
            {
                await _client.WriteMessagesAsync(new List<string> { "sonos_send " + UnboundPlayers[indexOfPlayer].IP + " PlaySound //" + project.Controller.LocalIp + "/VeltelioX1/doorbell.mp3",
                     "sonos_send " + UnboundPlayers[indexOfPlayer].IP + " Play" }).ConfigureAwait(false);

            }
        }

        /// <summary>
        /// Returns the device's own channel list rather than a copy, so changes the caller makes
        /// edit Setup directly. Returns null when there is no setup or no device in the zone.
        /// </summary>
        public List<MediaChannelDto> GetMediaChannelsForPlayerInZone(Guid zoneId)
        {
            if (Setup == null)
            {
                return null;
            }
            var foundMediaIndex = FindIndexInMediaByZoneId(Setup.MediaDevices, zoneId);
            if (foundMediaIndex >= 0)
            {
                return (Setup.MediaDevices[foundMediaIndex].Channels);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Edits the channel list in memory only; nothing is uploaded until another method sends
        /// the setup.
        /// </summary>
        public void RemoveChannelFromMedia(Guid zoneId, int channelIndex)
        {
			if (Setup == null)
			{
				return;
			}
			var foundMediaIndex = FindIndexInMediaByZoneId(Setup.MediaDevices, zoneId);
			if (foundMediaIndex >= 0 && channelIndex < Setup.MediaDevices[foundMediaIndex].Channels.Count)
			{
				Setup.MediaDevices[foundMediaIndex].Channels.RemoveAt(channelIndex);
			}
		}
        #endregion

        #region Private methods
        
        /// <summary>
        /// Expects space-separated tokens in which a SONOS token (any case) is followed by three
        /// key=value tokens, read by position as house id, IP and uuid. For example, "SONOS h=H1
        /// ip=X uuid=U1" adds a player with Uuid U1, or only refreshes the IP of an existing U1. An
        /// entry whose token has more or fewer than one '=' is skipped.
        /// </summary>
        void AddOrUpdate(string raw)
        {
            // Check existing first
            var messages = raw.Split(' ').ToList();
            var n = messages.Count();
            for (int i= 0; i < n; i++)
            {
                if(messages[i].Equals("SONOS", StringComparison.CurrentCultureIgnoreCase) && i + 3 < n)
                {
                    var houseId = messages[i + 1].Split('=');
                    var ip = messages[i + 2].Split('=');
                    var uuid = messages[i + 3].Split('=');
                    if (houseId.Count() == 2 && ip.Count() == 2 && uuid.Count() == 2)
                    {
                        int index = Players.FindIndex(p => p.Uuid == uuid[1]); //Already added?
                        if (index >= 0)
                        {
                            Players[index].IP = ip[1];
                        }
                        else
                        {
                            Players.Add(new SonosPlayer() { IP = ip[1], HouseId = houseId[1], Uuid = uuid[1], Name = "Sonos", ZoneId = Guid.Empty });
                        }
                    }
                    
                    // Together with the loop's increment, this jumps 8 tokens past the SONOS
                    // token, whether or not the entry parsed.
                    i = i + 7;
                }
            }
        }

        /// <summary>
        /// Adapts SendMediaToServer's callbacks. Success tells the delegate MediaSavedToServer and
        /// calls completion with null. A service error goes to OtherError and completion. Any other
        /// exception reaches only OtherError, so completion is not called.
        /// </summary>
        async Task UpdateMediaToServer(Guid projectId, Token token, Action<Veltelio.UnityWebService.Client.ApiException> completion = null)
        {
            try
            {
                await SendMediaToServer(projectId, token, () => 
                {  
                    Delegate?.MediaSavedToServer();
                    completion?.Invoke(null);
                }, (e) => 
                { 
                    Delegate?.OtherError(e);
                    completion?.Invoke(e);
                }).ConfigureAwait(false);
                
            }
            catch (Exception e)
            {
                Delegate?.OtherError(e);
            }
            
        }



        private bool? IsEmpty(Guid zoneId)
        {
            int index = Players.FindIndex(p => p.ZoneId == zoneId);
            if (index > -1)
            {
                return Players[index].IsEmpty();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only players still without a zone are matched; each takes the zone of the media device
        /// that lists its Uuid, and players already bound keep their zone.
        /// </summary>
        private void TryToMatchDevices(List<MediaDeviceDto> media)
        {
            if (Players.Count == 0 || media == null || media.Count == 0)
            {
                return;
            }
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].IsEmpty())
                {
                    int index = FindIndexInMedia(media, Players[i].Uuid);
                    if (index >= 0)
                    {
                        Players[i].ZoneId = media[index].ZoneId;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first device with any function whose Command equals the uuid,
        /// or -1 if none.
        /// </summary>
        private int FindIndexInMedia(List<MediaDeviceDto> media, string uuid)
        {
            for (int x = 0; x < media.Count(); x++)
            {
                if (media[x].Functions.Where(m => m.Command == uuid).Any())
                {
                    return x;
                }
            }
            return -1;
        }

        private int FindIndexInMediaByZoneId(List<MediaDeviceDto> media, Guid zoneId)
        {
            return media.FindIndex(m => m.ZoneId == zoneId);
        }

        /// <summary>
        /// Creates the channel list first if it is null, then appends the channels. Both callers
        /// leave isClearAll false, so existing channels stay and a repeated selection is added
        /// again. An empty selection changes nothing.
        /// </summary>
        private void AddChannelsToMedia(int foundMediaIndex, List<RadioChannel> selectedChannels, bool isClearAll = false)
        {
			var media = Setup.MediaDevices;

			// Update channels
			if (selectedChannels.Count > 0 && foundMediaIndex >= 0)
			{
				if (media[foundMediaIndex].Channels == null)
				{
					media[foundMediaIndex].Channels = new List<MediaChannelDto>();
				}
				if (isClearAll)
				{
					media[foundMediaIndex].Channels.Clear();
				}
				foreach (var channel in selectedChannels)
				{
					media[foundMediaIndex].Channels.Add(new MediaChannelDto()
					{
						MediaChannelId = channel.Id,
						Name = channel.Name,
						StreamUrl = channel.Url,
						Image = channel.Image,
						ChannelNo = channel.ChannelNo
					});
				}
			}
		}
        #endregion
    }
}
