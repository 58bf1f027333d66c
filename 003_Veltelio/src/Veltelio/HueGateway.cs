/*
 * Plain data holder for a gateway's IP address text and its Uuid.
 */
namespace Veltelio
{
    public class HueGateway
    {
        public string IP { get; set; }
        public string Uuid { get; set; }
    }
}
