using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    /// <summary>
    /// Where an alarm comes from, as AlarmDisplayUtils.GetZones reads it from the alarm's zone
    /// list; any level may be null.
    /// </summary>
    public class AlarmZones
    {
        public ZoneInfoDto Zone { get; set; }

        public ZoneInfoDto SubZone { get; set; }

        public ZoneInfoDto ParentZone { get; set; }

        public ZoneInfoDto GrandParentZone { get; set; }

        public bool IsComingFromSubZoneOfResidence { get; set; }
    }
}
