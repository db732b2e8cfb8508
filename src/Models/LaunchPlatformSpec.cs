/*
 * Catalogue entry for a launch platform type. ToScenarioUnit deploys a given quantity of it into a
 * scenario as a single ScenarioUnit row.
 */
using SQLite;
using System.Collections.Generic;

namespace CounterDrone.Core.Models;

/// <summary>
/// 发射装备型谱定义 (v1.0 数据库字段设计 2.2.4)
/// </summary>
[Table("LaunchPlatformSpec")]
public class LaunchPlatformSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";             // UUID, 必填
    public string Name { get; set; } = "";           // 必填
    public string Description { get; set; } = "";
    public int GunCount { get; set; } = 1;           // 发射器数量, ≥1
    public int ChannelsPerGun { get; set; } = 1;     // 每器通道数, ≥1
    public double ChannelInterval { get; set; } = 1.0; // 通道间隔 (s), >0
    public double Cooldown { get; set; } = 5.0;      // 冷却时间 (s), ≥0
    public double AmmoChangeTime { get; set; } = 30.0; // 弹种切换时间 (s), ≥0
    public string ModelId { get; set; } = "";        // 关联 ModelInfo.Id (3D 模型文件)
    /// <summary>
    /// [Ignore] keeps AmmoTypes out of the SQLite table, so the list is neither written nor read
    /// with the row.
    /// </summary>
    [Ignore]
    public List<int> AmmoTypes { get; set; } = new();  // 可选干扰剂类型 (AerosolType), 至少一个
    public int PlatformType { get; set; }            // PlatformType 枚举
    public double MuzzleVelocity { get; set; }       // m/s
    public double CruiseSpeed { get; set; }          // m/s
    public double ReleaseAltitude { get; set; }      // m

    /// <summary>
    /// MunitionCount counts one round per channel across all units, so 1 gun × 6 channels ×
    /// quantity 2 gives 12. The ammoType is stored as given without a check against AmmoTypes, and
    /// no ScenarioId is set.
    /// </summary>
    public ScenarioUnit ToScenarioUnit(AerosolType ammoType, int quantity, double posX, double posY, double posZ) =>
        new ScenarioUnit
        {
            LaunchPlatformSpecId = Id,
            EquipmentRole = (int)EquipmentRole.LaunchPlatform,
            Quantity = quantity,
            PositionX = posX, PositionY = posY, PositionZ = posZ,
            AerosolType = (int)ammoType,
            MunitionCount = GunCount * ChannelsPerGun * quantity
        };
}
