using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    /// <summary>
    /// A project as the library works with it: its controller, its zones and the controller objects
    /// of its functions. The static Initialize methods fill it from the web service's answers.
    /// </summary>
    public class Project
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The first of the project's controllers; the one the controller link goes to.
        /// </summary>
        public Controller Controller { get; set; }

        public List<ProjectController> ProjectControllers { get; set; }

        public Dictionary<Guid, Zone> Zones { get; set; } = new Dictionary<Guid, Zone>();

        /// <summary>
        /// The project's own zone, the one without a parent.
        /// </summary>
        public Zone Zone { get; set; }

        public List<ControllerObject> ControllerObjects { get; set; } = new List<ControllerObject>();

        public DateTime ProjectModifiedTimestamp { get; set; }

        public ProjectRebuildAdvice? RebuildAdvice { get; set; }

        public string YrWeatherUrl { get; set; }

        public ProjectPreferences Preferences { get; set; }

        public ProjectPosition Position { get; set; }

        public ProjectAddressDto Address { get; set; }

        public string ZonesSerialization { get; set; }

        public string FunctionsSerialization { get; set; }

        public string DevicesSerialization { get; set; }

        /// <summary>
        /// Projects from a project list: id, name and controllers only, so ControllerObjects is
        /// empty until the details are loaded.
        /// </summary>
        public static List<Project> MakeOldProjects(IEnumerable<GetProjectDetailsResponse> projects)
        {
            return projects.Select(p => new Project
            {
                Id = p.ProjectId,
                Name = p.Name,
                ProjectModifiedTimestamp = p.LastModifiedTimeUtc,
                RebuildAdvice = p.RebuildAdvice,
                ProjectControllers = p.Controllers,
                Controller = p.Controllers?.Select(c => new Controller
                {
                    Id = c.ControllerId,
                    MacAddress = c.MacAddress,
                    SerialNumber = c.SerialNumber,
                    LocalIp = c.LocalIp,
                    PublicIp = c.PublicIp,
                    TrafficServerHostAddress = c.TrafficServerHostAddress,
                    LicenseExpireTimeLocal = c.LicenseExpireTimeLocal
                }).FirstOrDefault()
            }).ToList();
        }

        /// <summary>
        /// Replaces the zone tree; the zone without a parent becomes the project's own zone.
        /// </summary>
        public static void InitializeZones(Project project, List<ProjectZone> zones)
        {
            project.Zones = zones.ToDictionary(z => z.ZoneId, z => new Zone(z.ZoneId, z.Name)
            {
                DisplaySortOrder = z.DisplayOrder,
                DisplayImage = z.DisplayImage,
                ControllerObjects = new List<ControllerObject>()
            });
            foreach (var z in zones.Where(z => z.ParentZoneId.HasValue && project.Zones.ContainsKey(z.ParentZoneId.Value)))
            {
                project.Zones[z.ZoneId].Parent = project.Zones[z.ParentZoneId.Value];
            }
            foreach (var zone in project.Zones.Values)
            {
                zone.Children = project.Zones.Values.Where(c => c.Parent == zone).ToList();
            }
            project.Zone = project.Zones.Values.FirstOrDefault(z => z.Parent == null);
        }

        /// <summary>
        /// Builds each function's controller object from its JSON definition and puts it in its
        /// zone; a zone not loaded yet is added. An alarm without a type takes the one its
        /// function's name gives.
        /// </summary>
        public static void InitializeFunctions(Project project, List<ProjectFunction> functions)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new ControllerActionJsonConverter() } });
            var objectsByZone = project.Zones.Values.ToDictionary(z => z.Id, z => new List<ControllerObject>());
            project.ControllerObjects = new List<ControllerObject>();

            foreach (var function in functions)
            {
                var type = typeof(ControllerObject).Assembly.GetType(typeof(ControllerObject).Namespace + "." + function.ObjectType);
                var controllerObject = (ControllerObject)function.Definition.ToObject(type, serializer);
                if (controllerObject is Alarm alarm && alarm.AlarmType == AlarmType.Unknown)
                {
                    alarm.AlarmType = AlarmUtils.GetAlarmTypeByFunctionName(function.Name);
                }
                project.ControllerObjects.Add(controllerObject);

                var zoneId = function.ZoneId ?? project.Zone?.Id;
                if (zoneId.HasValue)
                {
                    if (!project.Zones.ContainsKey(zoneId.Value))
                    {
                        project.Zones[zoneId.Value] = new Zone(zoneId.Value);
                        objectsByZone[zoneId.Value] = new List<ControllerObject>();
                    }
                    objectsByZone[zoneId.Value].Add(controllerObject);
                }
            }

            foreach (var zone in project.Zones.Values)
            {
                zone.ControllerObjects = objectsByZone[zone.Id];
            }
        }

        public static void InitializeDevices(Project project, List<DeviceEntry> devices, Token token)
        {
            foreach (var zone in project.Zones.Values)
            {
                zone.Cameras = devices?.Where(d => d.Type == DeviceType.Camera && d.ZoneId == zone.Id)
                    .Select(d => new Camera(d.DeviceId, d.Name, zone, token)).ToList();
            }
        }

        public static void InitializeTiles(Project project, List<CustomTileDto> tiles)
        {
            foreach (var zone in project.Zones.Values)
            {
                zone.CustomTiles = tiles?.Where(t => t.ZoneId == zone.Id)
                    .Select(t => new CustomTile { TileId = t.TileId, Name = t.Name, Image = t.Image, ZoneId = t.ZoneId }).ToList();
            }
        }
    }
}
