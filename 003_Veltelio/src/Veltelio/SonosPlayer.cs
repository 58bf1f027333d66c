/*
 * One discovered player. IsEmpty is true while ZoneId equals Guid.Empty, meaning no zone is bound,
 * and SetupSonos lists such players as unbound.
 */
using System;

namespace Veltelio
{
    public class SonosPlayer
    {
        public string IP { get; set; }
        public string Uuid { get; set; }
        public string HouseId { get; set; }

        public string Name { get; set; }

        public Guid ZoneId { get; set; }

        public bool IsEmpty()
        {
            if (ZoneId != Guid.Empty)
            {
                return false;
            }
            return true;
        }
    }
}
