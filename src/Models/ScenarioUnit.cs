using SQLite;
using System;

namespace CounterDrone.Core.Models;

/// <summary>
/// 想定中的装备部署 (发射装备 / 侦察装备)
/// </summary>
[Table("ScenarioUnit")]
public class ScenarioUnit
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [Indexed]
    public string ScenarioId { get; set; } = string.Empty;
    public string LaunchPlatformSpecId { get; set; } = string.Empty;  // 关联 LaunchPlatformSpec.Id
    public string SensorSpecId { get; set; } = string.Empty;          // 关联 SensorSpec.Id
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1. The ToScenarioUnit helpers set the role explicitly as LaunchPlatform or Detection.
    /// </summary>
    public int EquipmentRole { get; set; } = 1;                       // EquipmentRole 枚举
    public int Quantity { get; set; } = 1;
    public double PositionX { get; set; }                             // m
    public double PositionY { get; set; }                             // m
    public double PositionZ { get; set; }                             // m
    /// <summary>
    /// Null for sensor units, because only the launch helpers set the aerosol type and munition
    /// count.
    /// </summary>
    public int? AerosolType { get; set; }                             // AerosolType 枚举
    public int? MunitionCount { get; set; }
    public string WaveId { get; set; } = string.Empty;
    public string AmmunitionSpecId { get; set; } = string.Empty;
    public int Source { get; set; }
}
