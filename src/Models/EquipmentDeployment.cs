/*
 * Stores one piece of equipment deployed for a simulation task, using a single row shape for both
 * detection and interception roles. Role-specific fields are nullable, so each row fills only what
 * its role uses. TaskId is indexed for the repository's per-task lookups.
 */
using SQLite;

namespace CounterDrone.Core.Models;

[Table("EquipmentDeployment")]
public class EquipmentDeployment
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [Indexed]
    public string TaskId { get; set; } = string.Empty;

    // 装备角色: 0=侦测设备, 1=拦截设备
    public int EquipmentRole { get; set; } = 1;

    // 通用
    public int Quantity { get; set; } = 1;
    public string WaveId { get; set; } = string.Empty;
    public int Source { get; set; } = 0;

    // 平台类型
    public int? PlatformType { get; set; }

    // 部署位置
    public double PositionX { get; set; }
    public double PositionY { get; set; }
    public double PositionZ { get; set; }

    // 火力装备
    public int? AerosolType { get; set; }
    public int? MunitionCount { get; set; }
    public int? GunCount { get; set; }
    public int? ChannelsPerGun { get; set; }
    public double? ChannelInterval { get; set; }
    /// <summary>
    /// Unlike the other firing fields, Cooldown is not nullable and starts at 5.0, so detection
    /// rows carry a value as well.
    /// </summary>
    public double Cooldown { get; set; } = 5.0;

    public double? MuzzleVelocity { get; set; }
    public double? ReleaseAltitude { get; set; }
    public double? CruiseSpeed { get; set; }
    public double? RadarRange { get; set; }
    public double? EORange { get; set; }
    public double? IRRange { get; set; }
    public double? DetectionAccuracy { get; set; }

    // 俯仰角物理边界 + 探测高度范围
    public double? MinElevation { get; set; }
    public double? MaxElevation { get; set; }
    public double? MinDetectAlt { get; set; }
    public double? MaxDetectAlt { get; set; }
}
