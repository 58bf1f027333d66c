// Stand-in for the home controller: plain TCP on 127.0.0.1 (port 10023 by default), code page 1252,
// frames "[0x07 header] 0x01 body 0x02". It answers the object commands from the shared store and
// pushes every change to all its connections as SSN.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JalreNor.Site
{
    /// <summary>One link to a client: reads and writes frames.</summary>
    public class SiteLink
    {
        private readonly Stream _stream;
        private readonly Encoding _encoding;
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1);

        public SiteLink(TcpClient client, Stream stream, Encoding encoding)
        {
            Client = client;
            _stream = stream;
            _encoding = encoding;
        }

        public TcpClient Client { get; }

        /// <summary>The project whose objects this link reads and sets.</summary>
        public Guid ProjectId { get; set; }

        public Guid? ClientId { get; set; }

        /// <summary>The file being uploaded on this link: the name fwopen gave, the bytes so far.</summary>
        public (string Name, List<byte> Bytes) Upload { get; set; }

        public async Task SendAsync(string body)
        {
            var bytes = new List<byte> { 0x01 };
            bytes.AddRange(_encoding.GetBytes(body));
            bytes.Add(0x02);
            await _writeLock.WaitAsync();
            try
            {
                await _stream.WriteAsync(bytes.ToArray());
                await _stream.FlushAsync();
            }
            catch (Exception)
            {
                // A dead link is dropped by its reader.
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>The body of the next frame (any header skipped), or null when the link closed.</summary>
        public async Task<string> ReadAsync()
        {
            var body = new List<byte>();
            var inBody = false;
            var one = new byte[1];
            while (await _stream.ReadAsync(one) == 1)
            {
                switch (one[0])
                {
                    case 0x07:
                        inBody = false;
                        body.Clear();
                        break;
                    case 0x01:
                    case 0x05:
                    case 0x06:
                        inBody = true;
                        body.Clear();
                        break;
                    case 0x02:
                        if (inBody)
                        {
                            return _encoding.GetString(body.ToArray()).TrimEnd();
                        }
                        break;
                    default:
                        if (inBody)
                        {
                            body.Add(one[0]);
                        }
                        break;
                }
            }
            return null;
        }

        /// <summary>Closes with a reset, the way a controller that drops off the network is seen.</summary>
        public void Drop()
        {
            try
            {
                Client.LingerState = new LingerOption(true, 0);
                Client.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>A TCP listener on 127.0.0.1 that serves each client it accepts on its own link.</summary>
    public abstract class SiteServer
    {
        private readonly TcpListener _listener;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        protected SiteServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public ConcurrentDictionary<SiteLink, bool> Links { get; } = new ConcurrentDictionary<SiteLink, bool>();

        public void Start()
        {
            _listener.Start();
            _ = AcceptLoopAsync();
        }

        public void Stop()
        {
            _stop.Cancel();
            _listener.Stop();
            DropAll();
        }

        /// <summary>Drops every open link, as a restart of the server would.</summary>
        public void DropAll()
        {
            foreach (var link in Links.Keys)
            {
                link.Drop();
            }
        }

        protected abstract Task ServeAsync(TcpClient client);

        private async Task AcceptLoopAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception)
                {
                    return;
                }
                _ = ServeAsync(client);
            }
        }
    }

    public class ControllerServer : SiteServer
    {
        private readonly SiteStore _store;
        private readonly SiteSettings _settings;

        public ControllerServer(SiteStore store, SiteSettings settings) : base(settings.ControllerPort)
        {
            _store = store;
            _settings = settings;
            store.ObjectChanged += (project, id, line) => Push(Links.Keys, project, line);
        }

        /// <summary>The project this controller belongs to: the first one with a controller.</summary>
        public Guid ProjectId => _store.Data.Projects.First(p => p.Controllers.Count > 0).ProjectId;

        protected override async Task ServeAsync(TcpClient client)
        {
            var link = new SiteLink(client, client.GetStream(), Encoding.GetEncoding(1252)) { ProjectId = ProjectId };
            Links[link] = true;
            try
            {
                // One greeting, alone in its read: the client reads and drops the first frame.
                await Task.Delay(100);
                var mac = _store.Project(ProjectId).Controllers[0].MacAddress;
                await link.SendAsync("<connect " + mac + ">");
                string command;
                while ((command = await link.ReadAsync()) != null)
                {
                    await HandleAsync(_store, _settings, link, command, Links.Keys);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Links.TryRemove(link, out _);
                client.Dispose();
            }
        }

        public static void Push(IEnumerable<SiteLink> links, Guid projectId, string line)
        {
            foreach (var link in links.Where(l => l.ProjectId == projectId))
            {
                _ = link.SendAsync(line);
            }
        }

        /// <summary>
        /// The controller's commands, shared with the traffic server, which relays them to the same
        /// objects. Changes reach every link through the store's ObjectChanged.
        /// </summary>
        public static async Task HandleAsync(SiteStore store, SiteSettings settings, SiteLink link, string command, IEnumerable<SiteLink> links)
        {
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            var rest = command.Length > words[0].Length ? command.Substring(words[0].Length + 1) : string.Empty;
            int id = 0;
            var hasId = words.Length > 1 && int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
            var project = link.ProjectId;
            switch (words[0])
            {
                case "d_obj":
                case "status":
                    await link.SendAsync(hasId ? store.StateLine(project, id) ?? "err: unknown object " + words[1] : "err: missing object id");
                    break;
                case "set_value":
                    if (!hasId || words.Length < 3 || !store.SetValue(project, id, words.Skip(2).ToArray()))
                    {
                        await link.SendAsync("err: set_value " + rest);
                    }
                    break;
                case "new_state":
                    if (!hasId || !store.NewState(project, id, words.Length > 2 && int.TryParse(words[2], out var state) ? state : 0))
                    {
                        await link.SendAsync("err: new_state " + rest);
                    }
                    break;
                case "set_mtimer":
                    if (!hasId || !store.SetTimerSlot(project, id, words.Skip(2).ToArray()))
                    {
                        await link.SendAsync("err: set_mtimer " + rest);
                    }
                    break;
                case "set_enable":
                    if (!hasId || words.Length < 3 || !store.SetEnable(project, id, words[2] != "0"))
                    {
                        await link.SendAsync("err: set_enable " + rest);
                    }
                    break;
                case "echo":
                    await link.SendAsync(rest);
                    break;
                case "echoall":
                    foreach (var other in links.Where(l => l.ProjectId == project))
                    {
                        await other.SendAsync(rest.Trim('"'));
                    }
                    break;
                // A client's file upload: "fwopen name", "fwrite64 n base64" chunks in order, "fwclose".
                case "fwopen":
                    link.Upload = (rest, new List<byte>());
                    break;
                case "fwrite64" when link.Upload.Bytes != null && words.Length > 2:
                    link.Upload.Bytes.AddRange(Convert.FromBase64String(words[2]));
                    break;
                case "fwclose" when link.Upload.Name != null:
                    lock (store.Sync)
                    {
                        store.ControllerFiles[link.Upload.Name] = link.Upload.Bytes.ToArray();
                    }
                    Console.WriteLine($"Controller: received {link.Upload.Name}, {link.Upload.Bytes.Count} bytes");
                    link.Upload = default;
                    break;
                case "d_conf":
                    var controller = store.Project(project).Controllers[0];
                    await link.SendAsync("FW=" + controller.Firmware + "\nhttp=127.0.0.1:" + settings.WebPort.ToString(CultureInfo.InvariantCulture));
                    break;
                // The devices on the controller's network, one line each.
                case "d_sonos":
                    foreach (var player in store.Project(project).Controllers[0].SonosPlayers)
                    {
                        await link.SendAsync($"SONOS HouseID={player.HouseId} IP={player.Ip} UUID={player.Uuid}");
                    }
                    break;
                case "d_hue":
                    foreach (var bridge in store.Project(project).Controllers[0].HueBridges)
                    {
                        await link.SendAsync($"HUE IP={bridge.Ip} BridgeID={bridge.BridgeId}");
                    }
                    break;
                // "sonos_send ip PlaySound uri" or "sonos_send ip Play" to a player.
                case "sonos_send":
                    var sonos = store.Project(project).Controllers[0].SonosPlayers.FirstOrDefault(p => words.Length > 2 && p.Ip == words[1]);
                    lock (store.Sync)
                    {
                        switch (sonos == null ? null : words[2])
                        {
                            case "PlaySound" when words.Length > 3:
                                sonos.Source = words[3];
                                break;
                            case "Play":
                                sonos.Playing = true;
                                break;
                            default:
                                sonos = null;
                                break;
                        }
                    }
                    if (sonos == null)
                    {
                        await link.SendAsync("err: sonos_send " + rest);
                    }
                    break;
            }
        }
    }
}
