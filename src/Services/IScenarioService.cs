/*
 * Contract for editing a scenario in stages. The scenario library creates scenarios from a name
 * and number, updates, deletes and pages through them by keyword and date strings, and
 * GetScenarioDetail returns the assembled ScenarioConfig. Per-scenario parts follow: the combat
 * scene and its control zones, drone batches, deployment units and detection equipment, one cloud
 * dispersal, and routes. Routes are saved together with their waypoints under a wave id, and
 * waypoints can be filtered by that wave. UpdateStep records the editing step as an integer, and
 * GetEnums exposes enumeration metadata.
 */
using System.Collections.Generic;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Services
{
    /// <summary>
    /// Most child records (drone batches, units, detections, control zones, routes, waypoints) are
    /// deleted by their own id, but cloud dispersal is saved, read and deleted by scenario id.
    /// Detections are the same ScenarioUnit type as deployment units.
    /// </summary>
    public interface IScenarioService
    {
        // ── 场景库 ──

        /// <summary>新建场景</summary>
        Scenario CreateScenario(string name, string scenarioNumber);

        /// <summary>删除场景</summary>
        void DeleteScenario(string id);

        /// <summary>更新场景基本信息</summary>
        Scenario UpdateScenario(Scenario scenario);

        /// <summary>按筛选条件分页查询场景列表</summary>
        PagedResult<Scenario> SearchScenarios(string keyword, string dateFrom, string dateTo, int page, int pageSize);

        /// <summary>获取仿真配置完整数据</summary>
        ScenarioConfig GetScenarioDetail(string id);

        // ── 仿真场景 ──

        /// <summary>保存仿真场景配置</summary>
        void SaveScene(string scenarioId, CombatScene scene);

        /// <summary>获取仿真场景配置</summary>
        CombatScene GetScene(string scenarioId);

        /// <summary>批量保存管制区域</summary>
        void SaveControlZones(string scenarioId, List<ControlZone> zones);

        /// <summary>获取管制区域列表</summary>
        List<ControlZone> GetControlZones(string scenarioId);

        /// <summary>删除单个管制区域</summary>
        void DeleteControlZone(string id);

        // ── 无人机批次 ──

        /// <summary>保存无人机批次配置</summary>
        ScenarioDrone SaveScenarioDrone(string scenarioId, ScenarioDrone drone);

        /// <summary>追加无人机批次</summary>
        ScenarioDrone AddScenarioDrone(string scenarioId, ScenarioDrone drone);

        /// <summary>更新单个无人机批次</summary>
        void UpdateScenarioDrone(ScenarioDrone drone);

        /// <summary>删除单个无人机批次</summary>
        void DeleteScenarioDrone(string id);

        /// <summary>获取无人机批次列表</summary>
        List<ScenarioDrone> GetScenarioDrones(string scenarioId);

        // ── 设备布置/探测 ──

        /// <summary>保存设备布置</summary>
        void SaveDeployment(string scenarioId, List<ScenarioUnit> equips);

        /// <summary>追加单个布置单元</summary>
        ScenarioUnit AddDeploymentUnit(string scenarioId, ScenarioUnit unit);

        /// <summary>更新单个布置单元</summary>
        void UpdateDeploymentUnit(ScenarioUnit unit);

        /// <summary>删除单个布置单元</summary>
        void DeleteDeploymentUnit(string id);

        /// <summary>获取设备布置</summary>
        List<ScenarioUnit> GetDeploymentUnits(string scenarioId);

        /// <summary>添加探测设备</summary>
        void AddDetection(string scenarioId, ScenarioUnit detection);

        /// <summary>删除探测设备</summary>
        void DeleteDetection(string detectionId);

        /// <summary>获取探测设备列表</summary>
        List<ScenarioUnit> GetDetections(string scenarioId);

        // ── 云团 ──

        /// <summary>保存云团参数</summary>
        void SaveCloudDispersal(string scenarioId, CloudDispersal cloud);

        /// <summary>获取云团参数</summary>
        CloudDispersal GetCloudDispersal(string scenarioId);

        /// <summary>删除云团参数</summary>
        void DeleteCloudDispersal(string scenarioId);

        // ── 航路 ──

        /// <summary>保存单条航路及其关联航点</summary>
        void SaveRoute(string scenarioId, string waveId, RoutePlan route, List<Waypoint> waypoints);

        /// <summary>获取航路列表</summary>
        List<RoutePlan> GetRoutes(string scenarioId);

        /// <summary>删除航路</summary>
        void DeleteRoute(string id);

        /// <summary>获取场景所有航点</summary>
        List<Waypoint> GetWaypoints(string scenarioId);

        /// <summary>按编队批次筛选航点</summary>
        List<Waypoint> GetWaypointsByWave(string scenarioId, string waveId);

        /// <summary>删除航点</summary>
        void DeleteWaypoint(string id);

        /// <summary>更新步骤状态</summary>
        void UpdateStep(string scenarioId, int step);

        // ── 枚举元数据 ──

        /// <summary>获取系统枚举列表</summary>
        EnumMetadata GetEnums();
    }
}
