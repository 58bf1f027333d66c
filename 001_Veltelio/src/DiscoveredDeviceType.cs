/*
 * Enumerates two device kinds, Sonos and HueGateway, numbered 0 and 1.
 */
namespace Veltelio
{
    public enum DiscoveredDeviceType
    {
        Sonos,
        HueGateway
    }
}
