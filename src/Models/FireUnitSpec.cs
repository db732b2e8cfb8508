using SQLite;
using System.Collections.Generic;

namespace CounterDrone.Core.Models;

/// <summary>
/// 发射分队型谱定义 (v1.0 数据库字段设计 2.3.3)
/// </summary>
[Table("FireUnitSpec")]
public class FireUnitSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";  // UUID, 必填
    public string Name { get; set; } = "";  // 必填
    public int GunCount { get; set; } = 1;
    public int ChannelsPerGun { get; set; } = 1;
    public double ChannelInterval { get; set; } = 1.0;  // > 0
    public double Cooldown { get; set; } = 5.0;
    public double AmmoChangeTime { get; set; } = 30.0;
    public string ModelId { get; set; } = "";  // 关联 ModelInfo.Id (3D 模型文件)

    /// <summary>
    /// Ignored by SQLite, so this list is not persisted with the row and must be loaded or saved
    /// separately.
    /// </summary>
    [Ignore]
    public List<int> AmmoTypes { get; set; } = new();  // 可选气溶胶类型, 至少含发射装备类型选择的干扰剂类型
    public int PlatformType { get; set; }
    public double MuzzleVelocity { get; set; }
    public double CruiseSpeed { get; set; }
    public double ReleaseAltitude { get; set; }
    // 探测范围 (雷达探测范围/光电探测范围)
    public double RadarRange { get; set; }
    public double EORange { get; set; }
    public double IRRange { get; set; }
    /// <summary>
    /// The nullable limits mean "no limit set", which is different from a limit of zero.
    /// </summary>
    public double? MinElevation { get; set; }  // 探测俯仰角下限 (度)
    public double? MaxElevation { get; set; } // 探测俯仰角上限 (度)
    public double? MinDetectAlt { get; set; } // 探测高度下限 (m)
    public double? MaxDetectAlt { get; set; } // 探测高度上限 (m)

    /// <summary>
    /// MunitionCount is channels × units. For example, 2 guns × 4 channels × 3 units gives 24.
    /// EquipmentRole is always LaunchPlatform.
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
