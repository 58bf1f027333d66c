/*
 * Builds a view of a heating installation from a zone tree. The house-level temperature sensor and
 * house thermostat mode come from the parent zone's controller objects. Each candidate zone that
 * holds a non-saving ThermostatModus becomes a HeatingHouseGroup, which bundles that zone's
 * thermostat, relay, scheduler, settings, sensors, warning and saving function. Both constructors
 * call resetFields before populateFields, and the order matters because populateFields reads the
 * HouseThermostatModus that resetFields found. The house mode's action names are gathered by
 * reflection, and the groups end up sorted by display position.
 */
using System;
using System.Collections.Generic;


namespace Veltelio {

    public class HeatingHouseModus {
        /// <summary>
        /// Uses the zone itself for the house-level objects and its direct children as the
        /// candidate groups.
        /// </summary>
        public HeatingHouseModus(Zone zone) {
            resetFields(zone);
            populateFields(zone.Children);
        }

        /// <summary>
        /// Uses the project's root zone for the house-level objects and every zone in project.Zones
        /// as a candidate group, so the root also becomes a group if it is in that collection and
        /// holds a ThermostatModus.
        /// </summary>
        public HeatingHouseModus(Project project) {
            resetFields(project.Zone);
            populateFields(project.Zones.Values);
        }

        public List<HeatingHouseGroup> ThermostatGroups { get; set; }
        public TemperatureSensor TemperatureSensor { get; set; }
        public HouseThermostatModus HouseThermostatModus { get; set; }
        public List<string> Actions { get; set; }

        /// <summary>
        /// Resets every output so the object starts empty, then scans the parent's controller
        /// objects. When several TemperatureSensors are present, the last one wins. A
        /// HouseThermostatModus is taken only if its ZoneId equals the parent's Id, so one that
        /// belongs to another zone is ignored.
        /// </summary>
        private void resetFields(Zone parentZone) {
            ThermostatGroups = new List<HeatingHouseGroup>();
            TemperatureSensor = null;
            HouseThermostatModus = null;
            Actions = new List<string>();
            foreach (var c in parentZone.ControllerObjects) {
                if (c is TemperatureSensor) {
                    TemperatureSensor = (TemperatureSensor)c;
                } else if (c is HouseThermostatModus && ((HouseThermostatModus)c).ZoneId == parentZone.Id) {
                    HouseThermostatModus = (HouseThermostatModus)c;
                }
            }
        }

        private void populateFields(IEnumerable<Zone> zones) {
            Console.WriteLine(DateTime.UtcNow);

            foreach (var z in zones) {
                Thermostat thermostat = null;
                ThermostatModus thermostatModus = null;
                SavingFunction savingFunction = null;
                ThermostatModus savingFunctionModus = null;
                ThermostatModusSettings thermostatModusSettings = null;
                ThermostatScheduler thermostatScheduler = null;
                HeatRelay relay = null;
                MinMaxSensor minMaxSensor = null;
                ZoneWarning zoneWarning = null;
                // Within one zone, the last controller object of each type wins. Because the tests
                // are else-if, an object is stored only under the first type test it passes. A
                // ThermostatModus goes to the saving slot or the normal slot according to
                // IsSavingFunction.
                foreach (var c in z.ControllerObjects) {
                    if (c is Thermostat) {
                        thermostat = (Thermostat)c;
                    }
                    else if (c is ThermostatModus) {
                        var tm = (ThermostatModus)c;
                        if (tm.IsSavingFunction) {
                            savingFunctionModus = tm;
                        }
                        else {
                            thermostatModus = tm;
                        }
                    }
                    else if (c is ThermostatModusSettings) {
                        thermostatModusSettings = (ThermostatModusSettings)c;
                    }
                    else if (c is ThermostatScheduler) {
                        thermostatScheduler = (ThermostatScheduler)c;
                    }
                    else if (c is HeatRelay) {
                        relay = (HeatRelay)c;
                    }
                    else if (c is MinMaxSensor) {
                        minMaxSensor = (MinMaxSensor)c;
                    }
                    else if (c is ZoneWarning) {
                        zoneWarning = (ZoneWarning)c;
                    }
                    else if (c is SavingFunction) {
                        savingFunction = (SavingFunction)c;
                    }
                }
                // Only zones with a non-saving ThermostatModus produce a group; all other zones
                // are left out of ThermostatGroups.
                if (thermostatModus != null) {
                    var group = new HeatingHouseGroup();
                    group.ZoneId = z.Id;
                    group.Name = z.Name;
                    // A missing DisplaySortOrder becomes 0, so such zones sort together with any
                    // zone whose position is 0.
                    group.Position = z.DisplaySortOrder.GetValueOrDefault();
                    group.HeatRelay = relay;
                    group.Thermostat = thermostat;
                    group.ThermostatModus = thermostatModus != null ? thermostatModus : savingFunctionModus;
                    group.ThermostatScheduler = thermostatScheduler;
                    group.ThermostatModusSettings = thermostatModusSettings;
                    group.MinMaxSensor = minMaxSensor;
                    group.ZoneWarning = zoneWarning;
                    // Goes through the group's ThermostatModus getter, which at this point returns
                    // the normal mode assigned just above.
                    group.Actions = group.ThermostatModus?.GetActionsList();
                    group.SavingFunction = savingFunction;
                    ThermostatGroups.Add(group);
                }
            }

            Console.WriteLine(DateTime.UtcNow);
            if (HouseThermostatModus != null) {
                // Collects action names from every public property whose type is exactly
                // SetControllerAction; comparing full names means subclasses don't match. Each
                // name is cut before its last "Action", so SetComfortAction gives SetComfort. If a
                // matching name lacks "Action", LastIndexOf returns -1 and Substring throws
                // ArgumentOutOfRangeException.
                foreach (var p in HouseThermostatModus.GetType().GetProperties()) {
                    if (p.PropertyType.FullName == typeof(SetControllerAction).FullName) {
                        Actions.Add(p.Name.Substring(0, p.Name.LastIndexOf("Action")));
                    }
                }
            }
            // Orders groups by Position, lowest first. List.Sort is not stable, so zones with
            // equal positions may come out in any order.
            ThermostatGroups.Sort((HeatingHouseGroup g1, HeatingHouseGroup g2) => { return g1.Position.CompareTo(g2.Position); });

        }

    }

    /// <summary>
    /// Holds one zone's heating objects as collected by HeatingHouseModus. Every reference starts
    /// null and Position starts at -1 until the builder fills them.
    /// </summary>
    public class HeatingHouseGroup {

        //n.b. ThermostatModus may actually be a ThermostatModus or a SavingFunction, I will use method ThermostatModus(get) to return one or the other
        private ThermostatModus _savingFunctionModus;
        private ThermostatModus _thermostatModus;

        public HeatingHouseGroup() {
            Position = -1;
            Name = string.Empty;
            HeatRelay = null;
            Thermostat = null;
            ThermostatModusSettings = null;
            ThermostatScheduler = null;
            MinMaxSensor = null;
            ZoneWarning = null;
            Actions = null;
            SavingFunction = null;
            _thermostatModus = null;
            _savingFunctionModus = null;
        }
        public Guid ZoneId { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }

        public HeatRelay HeatRelay { get; set; }
        public Thermostat Thermostat { get; set; }

        /// <summary>
        /// The setter stores a mode in one of two slots by IsSavingFunction, and the getter prefers
        /// the normal slot. For example, after setting a normal mode and then a saving one, the
        /// getter still returns the normal mode. Assigning null clears both slots at once.
        /// </summary>
        public ThermostatModus ThermostatModus {
            get {
                if (_thermostatModus != null)
                    return _thermostatModus;
                return _savingFunctionModus;
            }
            set {
                if (value == null) {
                    _savingFunctionModus = null;
                    _thermostatModus = null;
                }
                else {
                    if (value.IsSavingFunction)
                        _savingFunctionModus = value;
                    else
                        _thermostatModus = value;
                }
            }
        }

        public ThermostatModusSettings ThermostatModusSettings { get; set; }
        public ThermostatScheduler ThermostatScheduler { get; set; }
        public MinMaxSensor MinMaxSensor { get; set; }
        public ZoneWarning ZoneWarning { get; set; }
        public SavingFunction SavingFunction { get; set; }
        /// <summary>
        /// Neither the constructor nor HeatingHouseModus sets this, so it stays null until a caller
        /// assigns it.
        /// </summary>
        public List<ZoneWarning> ZoneWarnings { get; set; }
        public List<string> Actions;
    }

    public class HeatRelay : ControllerObject {
        public HeatRelay(long id, string name = null, string friendlyName = null)
            : base(id, name, friendlyName) { }

        /// <summary>
        /// Returns the raw value only when the controller reports exactly one Double. An empty,
        /// missing, multi-value or non-Double payload gives NaN, which callers must test with
        /// Double.IsNaN because NaN equals nothing.
        /// </summary>
        public virtual Double RelayState {
            get {
                if (Values?.Length == 1 && Values[0] is Double) {
                    return (Double)Values[0];
                }
                return Double.NaN;
            }
        }
    }
}
