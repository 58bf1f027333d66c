/*
 * A Blinds subtype adding no members; the constructor forwards its arguments to Blinds.
 */
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace Veltelio
{
    public class IndividualBlinds : Blinds
    {

        public IndividualBlinds(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }
    }
}
