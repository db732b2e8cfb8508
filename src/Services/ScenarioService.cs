/*
 * Stores and loads one scenario's configuration across eight repositories, linking rows back to
 * the scenario through ScenarioId. Save methods write the scenario id, and where used the wave id
 * and order index, onto the passed objects before writing, so callers see those values after the
 * call. List saves replace the old data: they delete the existing rows first and then insert, so
 * an empty list clears them. Scene and cloud are single rows looked up by the scenario id itself
 * and saved by update-or-insert. GetScenarioDetail reads every part back into one ScenarioConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CounterDrone.Core.Models;
using CounterDrone.Core.Repository;

namespace CounterDrone.Core.Services
{
    /// <summary>
    /// 场景服务实现
    /// 负责场景库与场景配置（场景、管制区、无人机批次、设备布置、云团、航路）的存取
    /// </summary>
    public class ScenarioService : IScenarioService
    {
        /// <summary>
        /// One repository per kind of scenario data; the service keeps no other state, so every
        /// call reads or writes the database directly.
        /// </summary>
        private readonly ScenarioRepository _scenarioRepo;
        private readonly CombatSceneRepository _sceneRepo;
        private readonly ControlZoneRepository _zoneRepo;
        private readonly ScenarioDroneRepository _droneRepo;
        private readonly ScenarioUnitRepository _unitRepo;
        private readonly CloudDispersalRepository _cloudRepo;
        private readonly RoutePlanRepository _routeRepo;
        private readonly WaypointRepository _waypointRepo;

        /// <summary>
        /// No null checks are made, so a null repository only shows up when a method first uses it.
        /// </summary>
        public ScenarioService(
            ScenarioRepository scenarioRepo,
            CombatSceneRepository sceneRepo,
            ControlZoneRepository zoneRepo,
            ScenarioDroneRepository droneRepo,
            ScenarioUnitRepository unitRepo,
            CloudDispersalRepository cloudRepo,
            RoutePlanRepository routeRepo,
            WaypointRepository waypointRepo)
        {
            _scenarioRepo = scenarioRepo;
            _sceneRepo = sceneRepo;
            _zoneRepo = zoneRepo;
            _droneRepo = droneRepo;
            _unitRepo = unitRepo;
            _cloudRepo = cloudRepo;
            _routeRepo = routeRepo;
            _waypointRepo = waypointRepo;
        }

        // ==================== 场景库 ====================

        /// <summary>
        /// 编号为空时生成一个未被占用的编号（ScenarioNumber 唯一）
        /// </summary>
        public Scenario CreateScenario(string name, string scenarioNumber)
        {
            // A blank or whitespace-only number triggers generation: "SC-", the UTC date as
            // yyyyMMdd, "-", then the first six hex digits of a new Guid in upper case. The loop
            // draws again while a scenario with that number already exists.
            if (string.IsNullOrWhiteSpace(scenarioNumber))
            {
                do scenarioNumber = $"SC-{DateTime.UtcNow:yyyyMMdd}-{Guid.NewGuid().ToString("N")[..6].ToUpperInvariant()}";
                while (_scenarioRepo.GetByScenarioNumber(scenarioNumber) != null);
            }

            // A supplied number is used as given; only generated numbers are checked against
            // existing rows.
            var scenario = new Scenario { Name = name, ScenarioNumber = scenarioNumber };
            _scenarioRepo.Insert(scenario);
            return scenario;
        }

        /// <summary>
        /// 连同场景、管制区、无人机批次、设备、云团、航路与航点一并删除
        /// </summary>
        public void DeleteScenario(string id)
        {
            // Dependent rows go first and the scenario row last. Scene and cloud are deleted by
            // the scenario id, which is also the key GetScene and GetCloudDispersal look them up
            // by.
            _sceneRepo.Delete(id);
            _zoneRepo.DeleteByScenarioId(id);
            _droneRepo.DeleteByScenarioId(id);
            _unitRepo.DeleteByScenarioId(id);
            _cloudRepo.Delete(id);
            _routeRepo.DeleteByScenarioId(id);
            _waypointRepo.DeleteByScenarioId(id);
            _scenarioRepo.Delete(id);
        }

        public Scenario UpdateScenario(Scenario scenario)
        {
            // UpdatedAt is set to a UTC round-trip ("o") string before the write, and the same
            // instance is returned.
            scenario.UpdatedAt = DateTime.UtcNow.ToString("o");
            _scenarioRepo.Update(scenario);
            return scenario;
        }

        public PagedResult<Scenario> SearchScenarios(string keyword, string dateFrom, string dateTo, int page, int pageSize)
        {
            // 与报告检索相同：越界的分页参数回到默认值
            if (page < 1) page = 1;
            if (pageSize < 1) pageSize = 10;
            // Example: page 3 with size 20 skips 40 rows and takes 20; page 0 becomes 1 and size 0
            // becomes 10. The total count comes back through the out parameter.
            var items = _scenarioRepo.Search(keyword, dateFrom, dateTo, (page - 1) * pageSize, pageSize, out var total);
            return new PagedResult<Scenario> { Items = items, TotalCount = total, Page = page, PageSize = pageSize };
        }

        /// <summary>
        /// 场景不存在时返回 null；航点按波次分组，组内按 OrderIndex 排序
        /// </summary>
        public ScenarioConfig? GetScenarioDetail(string id)
        {
            // Only a missing scenario row gives null; every other missing part is filled in.
            var info = _scenarioRepo.GetById(id);
            if (info == null) return null;

            // A missing scene or cloud becomes a new default object carrying the scenario id.
            // GroupBy keeps the order GetWaypoints returns within each wave, and each wave id
            // appears once as a key.
            return new ScenarioConfig
            {
                Info = info,
                Scene = GetScene(id) ?? new CombatScene { ScenarioId = id },
                ControlZones = GetControlZones(id),
                Drones = GetScenarioDrones(id),
                Units = GetDeploymentUnits(id),
                Cloud = GetCloudDispersal(id) ?? new CloudDispersal { ScenarioId = id },
                Routes = GetRoutes(id),
                WaypointGroups = GetWaypoints(id).GroupBy(w => w.WaveId).ToDictionary(g => g.Key, g => g.ToList()),
            };
        }

        // ==================== 仿真场景 ====================

        public void SaveScene(string scenarioId, CombatScene scene)
        {
            // The id is written first because the existence check looks the scene up by that same
            // id; an existing row is updated, otherwise a new row is inserted.
            scene.ScenarioId = scenarioId;
            if (_sceneRepo.GetById(scenarioId) != null)
                _sceneRepo.Update(scene);
            else
                _sceneRepo.Insert(scene);
        }

        public CombatScene? GetScene(string scenarioId) => _sceneRepo.GetById(scenarioId);

        /// <summary>
        /// 以给定列表整体替换该场景的管制区，OrderIndex 按列表顺序编号
        /// </summary>
        public void SaveControlZones(string scenarioId, List<ControlZone> zones)
        {
            // Delete-then-insert, so an empty list removes all zones. Zones are renumbered from
            // list position: [a, b, c] get OrderIndex 0, 1, 2 whatever they held before, and
            // GetControlZones returns them in that order.
            _zoneRepo.DeleteByScenarioId(scenarioId);
            for (int i = 0; i < zones.Count; i++)
            {
                zones[i].ScenarioId = scenarioId;
                zones[i].OrderIndex = i;
                _zoneRepo.Insert(zones[i]);
            }
        }

        public List<ControlZone> GetControlZones(string scenarioId) => _zoneRepo.GetByScenarioId(scenarioId);

        /// <summary>
        /// Deletes one zone by its own id; the remaining zones keep their OrderIndex values.
        /// </summary>
        public void DeleteControlZone(string id) => _zoneRepo.Delete(id);

        // ==================== 无人机批次 ====================

        /// <summary>
        /// 每个波次一个批次：替换该场景同一波次的批次
        /// </summary>
        public ScenarioDrone SaveScenarioDrone(string scenarioId, ScenarioDrone drone)
        {
            // Every stored batch of this scenario with the same WaveId is deleted by id, then the
            // new batch is inserted; with no match this is a plain add.
            foreach (var old in _droneRepo.GetByScenarioId(scenarioId).Where(d => d.WaveId == drone.WaveId))
                _droneRepo.Delete(old.Id);
            return AddScenarioDrone(scenarioId, drone);
        }

        public ScenarioDrone AddScenarioDrone(string scenarioId, ScenarioDrone drone)
        {
            // Writes the scenario id onto the passed object, inserts it and returns that same
            // instance.
            drone.ScenarioId = scenarioId;
            _droneRepo.Insert(drone);
            return drone;
        }

        public void UpdateScenarioDrone(ScenarioDrone drone) => _droneRepo.Update(drone);

        public void DeleteScenarioDrone(string id) => _droneRepo.Delete(id);

        public List<ScenarioDrone> GetScenarioDrones(string scenarioId) => _droneRepo.GetByScenarioId(scenarioId);

        // ==================== 设备布置/探测 ====================

        /// <summary>
        /// 以给定列表整体替换该场景的设备单元
        /// </summary>
        public void SaveDeployment(string scenarioId, List<ScenarioUnit> equips)
        {
            // Every unit is re-added through AddDeploymentUnit, so each gets this scenario's id;
            // an empty list adds nothing back.
            _unitRepo.DeleteByScenarioId(scenarioId);
            foreach (var unit in equips)
                AddDeploymentUnit(scenarioId, unit);
        }

        public ScenarioUnit AddDeploymentUnit(string scenarioId, ScenarioUnit unit)
        {
            unit.ScenarioId = scenarioId;
            _unitRepo.Insert(unit);
            return unit;
        }

        public void UpdateDeploymentUnit(ScenarioUnit unit) => _unitRepo.Update(unit);

        public void DeleteDeploymentUnit(string id) => _unitRepo.Delete(id);

        public List<ScenarioUnit> GetDeploymentUnits(string scenarioId) => _unitRepo.GetByScenarioId(scenarioId);

        /// <summary>探测设备即 Detection 角色的设备单元</summary>
        public void AddDetection(string scenarioId, ScenarioUnit detection)
        {
            // The caller's role is overwritten before saving, which is what lets GetDetections
            // find the unit by role.
            detection.EquipmentRole = (int)EquipmentRole.Detection;
            AddDeploymentUnit(scenarioId, detection);
        }

        /// <summary>
        /// Detections are ordinary unit rows, so this is the same delete as DeleteDeploymentUnit.
        /// </summary>
        public void DeleteDetection(string detectionId) => _unitRepo.Delete(detectionId);

        public List<ScenarioUnit> GetDetections(string scenarioId)
            => _unitRepo.GetByScenarioIdAndRole(scenarioId, (int)EquipmentRole.Detection);

        // ==================== 云团 ====================

        public void SaveCloudDispersal(string scenarioId, CloudDispersal cloud)
        {
            // Mirrors SaveScene: the id is written first, then a row found by the scenario id is
            // updated, otherwise a new row is inserted.
            cloud.ScenarioId = scenarioId;
            if (_cloudRepo.GetById(scenarioId) != null)
                _cloudRepo.Update(cloud);
            else
                _cloudRepo.Insert(cloud);
        }

        public CloudDispersal? GetCloudDispersal(string scenarioId) => _cloudRepo.GetById(scenarioId);

        public void DeleteCloudDispersal(string scenarioId) => _cloudRepo.Delete(scenarioId);

        // ==================== 航路 ====================

        /// <summary>
        /// 每个场景每个波次一条航路：替换该波次的航路及其航点，OrderIndex 按给定顺序编号
        /// </summary>
        public void SaveRoute(string scenarioId, string waveId, RoutePlan route, List<Waypoint> waypoints)
        {
            // An existing route for this scenario and wave is removed through DeleteRoute, which
            // also removes that wave's waypoints, so the new waypoints never mix with the old
            // ones.
            var old = _routeRepo.GetByScenarioAndWave(scenarioId, waveId);
            if (old != null) DeleteRoute(old.Id);

            route.ScenarioId = scenarioId;
            route.WaveId = waveId;
            _routeRepo.Insert(route);
            // Waypoints get the scenario and wave ids and OrderIndex from list position, so the
            // third one gets 2. An empty list stores a route with no waypoints.
            for (int i = 0; i < waypoints.Count; i++)
            {
                waypoints[i].ScenarioId = scenarioId;
                waypoints[i].WaveId = waveId;
                waypoints[i].OrderIndex = i;
                _waypointRepo.Insert(waypoints[i]);
            }
        }

        public List<RoutePlan> GetRoutes(string scenarioId) => _routeRepo.GetByScenarioId(scenarioId);

        /// <summary>连同该波次的航点一并删除</summary>
        public void DeleteRoute(string id)
        {
            // An unknown route id is ignored. Waypoints are found through the stored route's
            // scenario and wave ids, so that wave's waypoints are deleted before the route row.
            var route = _routeRepo.GetById(id);
            if (route == null) return;
            foreach (var w in GetWaypointsByWave(route.ScenarioId, route.WaveId))
                _waypointRepo.Delete(w.Id);
            _routeRepo.Delete(id);
        }

        public List<Waypoint> GetWaypoints(string scenarioId) => _waypointRepo.GetByScenarioId(scenarioId);

        public List<Waypoint> GetWaypointsByWave(string scenarioId, string waveId)
            => _waypointRepo.GetByScenarioAndWave(scenarioId, waveId);

        public void DeleteWaypoint(string id) => _waypointRepo.Delete(id);

        public void UpdateStep(string scenarioId, int step)
        {
            // An unknown scenario is ignored; otherwise the step is saved through UpdateScenario,
            // which also refreshes UpdatedAt.
            var scenario = _scenarioRepo.GetById(scenarioId);
            if (scenario == null) return;
            scenario.CurrentStep = step;
            UpdateScenario(scenario);
        }

        // ==================== 枚举元数据 ====================

        public EnumMetadata GetEnums() => new EnumMetadata
        {
            DroneType = Items<DroneType>(ReportGenerator.TranslateTarget),
            PowerType = Items<PowerType>(ReportGenerator.TranslatePower),
            PlatformType = Items<PlatformType>(p => p == Models.PlatformType.AirBased ? "空基" : "地基"),
            AerosolType = Items<AerosolType>(ReportGenerator.TranslateAerosol),
            WeatherType = Items<WeatherType>(ReportGenerator.TranslateWeather),
            WindDirection = Items<WindDirection>(ReportGenerator.TranslateWindDirection),
            SceneType = Items<SceneType>(ReportGenerator.TranslateScene),
            FormationMode = Items<FormationMode>(f => f switch
            {
                Models.FormationMode.Single => "单机", Models.FormationMode.Formation => "编队", _ => "蜂群"
            }),
            TriggerMode = Items<TriggerMode>(ReportGenerator.TranslateTrigger),
            ReleaseMode = Items<ReleaseMode>(ReportGenerator.TranslateRelease),
            EquipmentRole = Items<EquipmentRole>(r => r == Models.EquipmentRole.Detection ? "探测设备" : "发射平台"),
            EntityType = Items<EntityType>(e => e switch
            {
                Models.EntityType.Drone => "无人机", Models.EntityType.Platform => "发射平台",
                Models.EntityType.DetectionEquip => "探测设备", Models.EntityType.Cloud => "云团", _ => "弹药"
            }),
            SensorType = Items<SensorType>(s => s switch
            {
                Models.SensorType.Radar => "雷达", Models.SensorType.EO => "光电", _ => "红外"
            }),
        };

        /// <summary>
        /// One item per value, in the order Enum.GetValues returns, ascending by underlying value:
        /// the integer value, the C# member name, and the display name from the given function.
        /// </summary>
        private static List<EnumItem> Items<T>(Func<T, string> chineseName) where T : struct, Enum
            => Enum.GetValues<T>()
                .Select(v => new EnumItem { Value = Convert.ToInt32(v), Name = v.ToString(), ChineseName = chineseName(v) })
                .ToList();
    }
}
