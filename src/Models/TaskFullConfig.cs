/*
 * Bundles a task with its scene, zones, targets, equipment, cloud, routes and waypoint groups in
 * one object. Every member starts non-null and empty, so callers can add to the lists without null
 * checks.
 */
namespace CounterDrone.Core.Models;

public class TaskFullConfig
{
    public SimTask Task { get; set; } = new();
    public CombatScene Scene { get; set; } = new();
    public List<ControlZone> ControlZones { get; set; } = new();
    public List<TargetConfig> Targets { get; set; } = new();
    public List<EquipmentDeployment> Equipment { get; set; } = new();
    public CloudDispersal Cloud { get; set; } = new();
    public List<RoutePlan> Routes { get; set; } = new();
    public Dictionary<string, List<Waypoint>> WaypointGroups { get; set; } = new();
}
