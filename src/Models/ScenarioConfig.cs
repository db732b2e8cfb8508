/*
 * Bundles every part of one scenario into one object whose members all start as new, empty
 * instances rather than null.
 */
using System.Collections.Generic;

namespace CounterDrone.Core.Models;

/// <summary>
/// 整个想定的完整配置 (用于仿真引擎的 ScenarioLoader)
/// </summary>
public class ScenarioConfig
{
    public Scenario Info { get; set; } = new();
    public CombatScene Scene { get; set; } = new();
    public List<ControlZone> ControlZones { get; set; } = new();
    public List<ScenarioDrone> Drones { get; set; } = new();          // 机型配置 (设计阶段)
    public List<ScenarioUnit> Units { get; set; } = new();
    public CloudDispersal Cloud { get; set; } = new();                // 云团扩散 (设计阶段)
    public List<RoutePlan> Routes { get; set; } = new();
    /// <summary>
    /// Keyed by wave id, with each list holding that wave's waypoints.
    /// </summary>
    public Dictionary<string, List<Waypoint>> WaypointGroups { get; set; } = new();  // WaveId → Waypoints
}
