/*
 * Turns alarm data into display values. AlarmDisplayUtils maps severities and alert kinds to
 * colors, zone types to labels, and an alarm's ZoneInfo list to either a " > " joined path string
 * or an AlarmZones object. GetZoneHierarchy and GetZones use the same index-picking rules on
 * ZoneInfo, and GetHierarchy formats the ancestor part of an AlarmZones result. AlarmUtils
 * separately maps a function name string to an AlarmType.
 */
using System;
using System.Collections.Generic;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    public static class AlarmDisplayUtils
    {
        /// <summary>
        /// Border and background always get the same color for a severity, and text is always
        /// white; any value not listed falls to the default and is shown red like Critical.
        /// </summary>
        public static AlarmColors GetColors(AlarmSeverity severity)
        {
            var colors = new AlarmColors();
            switch (severity)
            {
                case AlarmSeverity.Informative:
                    colors.BorderColor = AlarmColors.LightGrey;
                    colors.BackgroundColor = AlarmColors.LightGrey;
                    break;
                case AlarmSeverity.Success:
                    colors.BorderColor = AlarmColors.Green;
                    colors.BackgroundColor = AlarmColors.Green;
                    break;
                case AlarmSeverity.Low:
                    colors.BorderColor = AlarmColors.DarkGrey;
                    colors.BackgroundColor = AlarmColors.DarkGrey;
                    break;
                case AlarmSeverity.Medium:
                    colors.BorderColor = AlarmColors.Yellow;
                    colors.BackgroundColor = AlarmColors.Yellow;
                    break;
                case AlarmSeverity.High:
                    colors.BorderColor = AlarmColors.Blue;
                    colors.BackgroundColor = AlarmColors.Blue;
                    break;
                case AlarmSeverity.Critical:
                    colors.BorderColor = AlarmColors.Red;
                    colors.BackgroundColor = AlarmColors.Red;
                    break;
                default:
                    colors.BorderColor = AlarmColors.Red;
                    colors.BackgroundColor = AlarmColors.Red;
                    break;
            }
            colors.TextColor = AlarmColors.White;
            return colors;
        }

        /// <summary>
        /// Requires a non-null alarm.
        /// </summary>
        public static AlarmColors GetColors(AlarmEntryDto alarm) => GetColors(alarm.Severity);

        public static System.Drawing.Color GetColor(
            HealthcareAlarmOrAlert healthcareAlarmOrAlert)
        {
            // Alerts show yellow unless their type code is OfflineAlert; alarms and offline alerts
            // both show red.
            if (healthcareAlarmOrAlert.IsAlert
                && healthcareAlarmOrAlert.AlarmOrAlert.TypeCode != AlarmTypeCodes.OfflineAlert)
            {
                return AlarmColors.Yellow;
            }
            return AlarmColors.Red;
        }


        /// <summary>
        /// Returns a fixed label per zone type; a null zone type or one not listed here gets the
        /// fallback label.
        /// </summary>
        public static string GetZoneTypeName(ZoneType? zoneTypeId)
        {
            if (zoneTypeId.HasValue)
            {
                switch (zoneTypeId.Value)
                {
                    case ZoneType.SubZone:
                        return "Undersone";
                    case ZoneType.Residence:
                        return "Boenhet";
                    case ZoneType.Area:
                        return "Område";
                    case ZoneType.Root:
                        return "Rotsone";
                }
            }
            return "Ukjent posisjon";
        }

        public static string GetZoneHierarchy(HealthcareAlarmOrAlert alarmOrAlert)
        {
            // Whe an alarm is coming from a resident's subzone,
            // we want to display the subzone's parent residence first.
            int? index = default;
            int childIndex = 0;

            // By default ZoneInfo[0] is the shown zone and ZoneInfo[1], if present, starts the
            // ancestor part. ZoneInfo must have at least one entry, because ZoneInfo[childIndex]
            // is read below.
            int? parentIndex = alarmOrAlert.AlarmOrAlert.ZoneInfo.Count >= 2 ? 1 : null;

            // If trigger zone is different, that means the zone is from a rule.
            // We want to display the zone from the rule.
            if (!alarmOrAlert.AlarmOrAlert.IsTriggerZoneDifferentFromEventZone
                && alarmOrAlert.AlarmOrAlert.ZoneInfo.Count >= 2)
            {
                // Subzone at 0 under a residence at 1: the residence becomes the main zone, the
                // subzone is shown first, and the ancestor part moves to index 2.
                if (alarmOrAlert.AlarmOrAlert.ZoneInfo[0].Type == ZoneType.SubZone
                    && alarmOrAlert.AlarmOrAlert.ZoneInfo[1].Type == ZoneType.Residence)
                {
                    childIndex = 1;

                    parentIndex = alarmOrAlert.AlarmOrAlert.ZoneInfo.Count >= 3 ? 2 : null;

                    index = 0;
                }

                // A subzone in the ancestor slot is skipped for the entry after it, but only when
                // such an entry exists.
                if (parentIndex.HasValue
                    && alarmOrAlert.AlarmOrAlert.ZoneInfo[parentIndex.Value].Type == ZoneType.SubZone
                    && alarmOrAlert.AlarmOrAlert.ZoneInfo.Count > parentIndex.Value + 1)
                {
                    // Residence parents are ignored in this hierarxhy
                    parentIndex = parentIndex + 1;
                }
            }

            var index1 = index.HasValue ? alarmOrAlert.AlarmOrAlert.ZoneInfo[index.Value] : null;
            var index3 = parentIndex.HasValue ? alarmOrAlert.AlarmOrAlert.ZoneInfo[parentIndex.Value] : null;
            var index4 = parentIndex.HasValue
                    && alarmOrAlert.AlarmOrAlert.ZoneInfo.Count > parentIndex.Value + 1
                    ? alarmOrAlert.AlarmOrAlert.ZoneInfo[parentIndex.Value + 1]
                    : null;
            // Output order is index1 > index3 > index4 > index2, with missing parts left out.
            // Example [SubZone A, Residence B, SubZone C, Area D]: index=0, childIndex=1,
            // parentIndex 2 moves to 3, giving "A > D > B". Plain [X, Y, Z] with Y not a subzone
            // gives "Y > Z > X"; one entry gives just its name.
            var index2 = alarmOrAlert.AlarmOrAlert.ZoneInfo[childIndex];

            string zoneHierarchy = null;

            if (index1 != null)
            {
                zoneHierarchy = index1.Name;
            }

            if (index3 != null)
            {
                if (zoneHierarchy == null)
                {
                    zoneHierarchy = index3.Name;
                }
                else
                {
                    zoneHierarchy += $" > {index3.Name}";
                }
            }

            if (index4 != null)
            {
                if (zoneHierarchy == null)
                {
                    zoneHierarchy = index4.Name;
                }
                else
                {
                    zoneHierarchy += $" > {index4.Name}";
                }
            }

            if (index2 != null)
            {
                if (zoneHierarchy == null)
                {
                    zoneHierarchy = index2.Name;
                }
                else
                {
                    zoneHierarchy += $" > {index2.Name}";
                }
            }
            // Not null, since index2 is always read from the list.
            return zoneHierarchy;
        }

        /// <summary>
        /// Uses the same index rules as GetZoneHierarchy, but returns the chosen entries as named
        /// fields. Here parentIndex is the main Zone, childIndex the SubZone, and grandParentIndex
        /// the ParentZone, with the entry after it as GrandParentZone.
        /// </summary>
        public static AlarmZones GetZones(
            IList<ZoneInfoDto> zoneInfo,
            bool isTriggerZoneDifferentFromEventZone)
        {
            var alarmZones = new AlarmZones();

            // Whe an alarm is coming from a resident's subzone,
            // we want to display the subzone's parent residence first.
            int? childIndex = default;
            int parentIndex = 0;

            int? grandParentIndex = zoneInfo.Count >= 2 ? 1 : null;

            // If trigger zone is different, that means the zone is from a rule.
            // We want to display the zone from the rule.
            if (!isTriggerZoneDifferentFromEventZone
                && zoneInfo.Count >= 2)
            {
                if (zoneInfo[0].Type == ZoneType.SubZone
                    && zoneInfo[1].Type == ZoneType.Residence)
                {
                    // Set only in the subzone-under-residence case; otherwise it is left at its
                    // default.
                    alarmZones.IsComingFromSubZoneOfResidence = true;
                    parentIndex = 1;

                    grandParentIndex = zoneInfo.Count >= 3 ? 2 : null;

                    childIndex = 0;
                }

                // Example [SubZone A, Residence B, SubZone C, Area D]: grandParentIndex 2 points
                // at a subzone with an entry after it, so it moves to 3. This gives Zone=B,
                // SubZone=A, ParentZone=D and GrandParentZone=null.
                if (grandParentIndex.HasValue
                    && zoneInfo[grandParentIndex.Value].Type == ZoneType.SubZone
                    && zoneInfo.Count > grandParentIndex.Value + 1)
                {
                    // Residence parents are ignored in this hierarxhy
                    grandParentIndex = grandParentIndex + 1;
                }
            }

            // An empty zoneInfo fails here; a single entry yields only Zone, with the other three
            // fields null.
            alarmZones.Zone = zoneInfo[parentIndex];
            alarmZones.SubZone = childIndex.HasValue ? zoneInfo[childIndex.Value] : null;
            alarmZones.ParentZone = grandParentIndex.HasValue ? zoneInfo[grandParentIndex.Value] : null;
            alarmZones.GrandParentZone = grandParentIndex.HasValue
                    && zoneInfo.Count > grandParentIndex.Value + 1
                    ? zoneInfo[grandParentIndex.Value + 1]
                    : null;


            return alarmZones;
        }

        public static AlarmZones GetZones(AlarmEntryDto alarm)
        {
            return GetZones(alarm.ZoneInfo, alarm.IsTriggerZoneDifferentFromEventZone);
        }

        /// <summary>
        /// Puts GrandParentZone's name before ParentZone's name, joined by " &gt; ". The Zone and
        /// SubZone fields are not used. Returns null when both are null, and only the grandparent's
        /// name when ParentZone is null.
        /// </summary>
        public static string GetHierarchy(AlarmZones zones)
        {
            string zoneHierarchy = zones.GrandParentZone?.Name;

            if (zones.ParentZone != null)
            {
                if (zoneHierarchy == null)
                {
                    zoneHierarchy = zones.ParentZone.Name;
                }
                else
                {
                    zoneHierarchy += $" > {zones.ParentZone.Name}";
                }
            }
            return zoneHierarchy;
        }

    }


    public static class AlarmUtils
    {
        /// <summary>
        /// Matching is exact and case-sensitive; a null or unmatched name returns
        /// AlarmType.Unknown.
        /// </summary>
        public static AlarmType GetAlarmTypeByFunctionName(
            string functionName)
        {
            var alarmType = AlarmType.Unknown;

            switch (functionName)
            {
                case "ZoneAlarmState":
                    alarmType = AlarmType.PatientSignalAlarmState;
                    break;
                case "ZoneAlarmPresent":
                    alarmType = AlarmType.PatientSignalAlarmPresent;
                    break;
                case "ZoneAlarmNormal":
                    alarmType = AlarmType.PatientSignalAlarmNormal;
                    break;
                case "ZoneAlarmEmergency":
                    alarmType = AlarmType.PatientSignalAlarmEmergency;
                    break;
                case "ZoneAlarmAssistance":
                    alarmType = AlarmType.PatientSignalAlarmAssistance;
                    break;
            }
            return alarmType;
        }
    }
}
