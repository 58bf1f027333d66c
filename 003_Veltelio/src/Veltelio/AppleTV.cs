/*
 * Exposes eleven remote-control commands, for Apple TV navigation and playback plus TV volume,
 * each as a ControllerAction property read from JSON through ControllerActionJsonConverter.
 * SetObjectRepository hands one IObjects to every action that is present. Each Async method then
 * awaits its own action's InvokeAsync, and that action carries whatever Client SetObjectRepository
 * gave it.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Veltelio
{

    public class AppleTV : ControllerObject
    {

        public AppleTV(long id, string name = null, string friendlyName = null) :
            base(id, name, friendlyName)
        {
        }

        /// <summary>
        /// Each command is converted by ControllerActionJsonConverter, and a command absent from
        /// the JSON stays null, which is why SetObjectRepository checks each one.
        /// </summary>
        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVStart { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVStop { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVMenuLeft { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVMenuUp { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVMenuRight { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVMenuDown { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVMenuOK { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVMenu { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AppleTVPlay { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction TVVolInc { get; set; }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction TVVolDec { get; set; }

        /// <summary>
        /// Assigns the same repository to every command that exists and skips null ones, so a
        /// device that offers only some commands is still wired without error; the missing commands
        /// simply get no Client.
        /// </summary>
        public override void SetObjectRepository(IObjects client)
        {
            if (AppleTVStart != null) AppleTVStart.Client = client;
            if (AppleTVStop != null) AppleTVStop.Client = client;
            if (AppleTVMenuLeft != null) AppleTVMenuLeft.Client = client;
            if (AppleTVMenuUp != null) AppleTVMenuUp.Client = client;
            if (AppleTVMenuRight != null) AppleTVMenuRight.Client = client;
            if (AppleTVMenuDown != null) AppleTVMenuDown.Client = client;
            if (AppleTVMenuOK != null) AppleTVMenuOK.Client = client;
            if (AppleTVMenu != null) AppleTVMenu.Client = client;
            if (AppleTVPlay != null) AppleTVPlay.Client = client;
            if (TVVolInc != null) TVVolInc.Client = client;
            if (TVVolDec != null) TVVolDec.Client = client;
        }

        /// <summary>
        /// Sends the start command; if AppleTVStart was never set, dereferencing it throws
        /// NullReferenceException, and the same holds for every command method below.
        /// </summary>
        public async Task AppleTVStartAsync()
        {
            // The bare throw rethrows the same exception with its original stack trace, so any
            // failure from InvokeAsync reaches the caller unchanged; each command method follows
            // this pattern.
            try
            {
                // ConfigureAwait(false) lets the rest of the method run on any thread instead of
                // the caller's context, so a UI thread blocking on this task cannot deadlock it.
                await AppleTVStart.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        public async Task AppleTVStopAsync()
        {
            try
            {
                await AppleTVStop.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        public async Task AppleTVMenuLeftAsync()
        {
            try
            {
                await AppleTVMenuLeft.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        public async Task AppleTVMenuUpAsync()
        {
            try
            {
                await AppleTVMenuUp.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        public async Task AppleTVMenuRightAsync()
        {
            try
            {
                await AppleTVMenuRight.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        public async Task AppleTVMenuDownAsync()
        {
            try
            {
                await AppleTVMenuDown.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        public async Task AppleTVMenuOKAsync()
        {
            try
            {
                await AppleTVMenuOK.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Invokes the plain menu command, which is distinct from the four directional commands and
        /// the OK command above.
        /// </summary>
        public async Task AppleTVMenuAsync()
        {
            try
            {
                await AppleTVMenu.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        public async Task AppleTVPlayAsync()
        {
            try
            {
                await AppleTVPlay.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Each call invokes TVVolInc exactly once, so repeated volume steps need repeated calls.
        /// </summary>
        public async Task TVVolIncAsync()
        {
            try
            {
                await TVVolInc.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Counterpart of TVVolIncAsync, invoking TVVolDec once per call.
        /// </summary>
        public async Task TVVolDecAsync()
        {
            try
            {
                await TVVolDec.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }
    }
}
