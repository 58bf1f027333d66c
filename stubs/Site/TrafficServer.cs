// Stand-in for the traffic server: TLS on 127.0.0.1 (port 3428 by default) with the Site's
// certificate, UTF-8 frames. A plain greeting goes out before TLS; the client's first frame is its
// token handshake, checked against the web part's tokens and the project's controller licence. It
// relays the object commands to the shared store and pushes the project's changes, alarms, events and
// project changes.
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace JalreNor.Site
{
    public class TrafficServer : SiteServer
    {
        private readonly SiteStore _store;
        private readonly SiteSettings _settings;
        private readonly X509Certificate2 _certificate;

        public TrafficServer(SiteStore store, SiteSettings settings, X509Certificate2 certificate) : base(settings.TrafficServerPort)
        {
            _store = store;
            _settings = settings;
            _certificate = certificate;
            store.ObjectChanged += (project, id, line) => ControllerServer.Push(Links.Keys, project, line);
            store.TrafficMessage += (project, message) => ControllerServer.Push(Links.Keys, project, message);
            store.ClientMessage += (client, message) =>
            {
                foreach (var link in Links.Keys.Where(l => l.ClientId == client))
                {
                    _ = link.SendAsync(message);
                }
            };
        }

        protected override async Task ServeAsync(TcpClient client)
        {
            SiteLink link = null;
            try
            {
                await Task.Delay(100);
                await new SiteLink(client, client.GetStream(), Encoding.UTF8).SendAsync("WELCOME");
                var tls = new SslStream(client.GetStream(), false);
                await tls.AuthenticateAsServerAsync(_certificate);
                link = new SiteLink(client, tls, Encoding.UTF8);

                var handshake = await link.ReadAsync();
                var refusal = handshake == null || !Accept(link, handshake) ? "INVALID-TOKEN" : Expired(link.ProjectId) ? "SUBSCRIPTION-EXPIRED" : null;
                if (refusal != null)
                {
                    await link.SendAsync("login-to " + (Tag(handshake, "mac") ?? ControllerMac(link.ProjectId)) + " " + refusal);
                    // The client closes on this answer; closing first could reset the link before
                    // the answer is read.
                    await Task.WhenAny(DrainAsync(link), Task.Delay(10000));
                    return;
                }
                Links[link] = true;
                await link.SendAsync("ahc connected");

                string command;
                while ((command = await link.ReadAsync()) != null)
                {
                    if (command.StartsWith("GIMME ", StringComparison.Ordinal))
                    {
                        await link.SendAsync(command.Substring("GIMME ".Length));
                    }
                    else if (command == "unicode on")
                    {
                        await link.SendAsync("UNICODE ON");
                    }
                    else
                    {
                        await ControllerServer.HandleAsync(_store, _settings, link, command, Links.Keys);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (link != null)
                {
                    Links.TryRemove(link, out _);
                }
                client.Dispose();
            }
        }

        /// <summary>
        /// A live token with its secret binds the link to a project: the one named in the
        /// handshake (by id or controller MAC) if the token may reach it, else the token's own.
        /// </summary>
        private bool Accept(SiteLink link, string handshake)
        {
            Guid.TryParse(Tag(handshake, "projectId"), out var projectId);
            var named = _store.Project(projectId) ?? _store.ProjectOfController(Tag(handshake, "mac"));
            link.ProjectId = named?.ProjectId ?? Guid.Empty;
            if (!Guid.TryParse(Tag(handshake, "tokenId"), out var tokenId))
            {
                return false;
            }
            var token = _store.LiveToken(tokenId, Tag(handshake, "secret"));
            var projects = token == null ? new List<SeedProject>() : _store.ProjectsOf(token);
            var project = named != null ? projects.FirstOrDefault(p => p.ProjectId == named.ProjectId) : projects.FirstOrDefault();
            if (project == null)
            {
                return false;
            }
            link.ProjectId = project.ProjectId;
            link.ClientId = token.ClientId;
            return true;
        }

        /// <summary>A controller of the project has a licence that ran out.</summary>
        private bool Expired(Guid projectId)
        {
            lock (_store.Sync)
            {
                return _store.Project(projectId).Controllers.Any(c => c.LicenseExpireTimeLocal < DateTime.Now);
            }
        }

        private static async Task DrainAsync(SiteLink link)
        {
            while (await link.ReadAsync() != null)
            {
            }
        }

        private string ControllerMac(Guid projectId) => _store.Project(projectId)?.Controllers.FirstOrDefault()?.MacAddress ?? "00:00:00:00:00:00";

        private static string Tag(string text, string name)
        {
            var match = Regex.Match(text ?? string.Empty, "<" + name + ">(.*?)</" + name + ">");
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
