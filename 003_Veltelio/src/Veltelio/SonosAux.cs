/*
 * Wraps one auxiliary command as a ControllerAction and invokes it through the repository set by
 * SetObjectRepository.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace Veltelio
{

    public class SonosAux : ControllerObject
    {

        public SonosAux(long id, string name = null, string friendlyName = null) :
            base(id, name, friendlyName)
        {
        }

        [JsonConverter(typeof(ControllerActionJsonConverter))]
        public ControllerAction AuxAction { get; set; }

        public override void SetObjectRepository(IObjects client)
        {
            // AuxAction is not null-checked, so it must have been read from JSON before this call,
            // or a NullReferenceException is thrown.
            AuxAction.Client = client;
        }

        public async Task AuxAsync()
        {
            try
            {
                await AuxAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }
    }
}
