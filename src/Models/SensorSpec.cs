using SQLite;

namespace CounterDrone.Core.Models;

/// <summary>
/// 侦察装备型谱定义 (v1.0 数据库字段设计 2.2.5)
/// </summary>
[Table("SensorSpec")]
public class SensorSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";            // UUID, 必填
    public string Name { get; set; } = "";          // 必填
    public double Accuracy { get; set; } = 50;      // RMS 误差 (m), ≥0
    public double RadarRange { get; set; }
    public double EORange { get; set; }
    public double IRRange { get; set; }
    public double? MinElevation { get; set; }  // 探测俯仰角下限 (度)
    public double? MaxElevation { get; set; } // 探测俯仰角上限 (度)
    public double? MinDetectAlt { get; set; } // 探测高度下限 (m)
    public double? MaxDetectAlt { get; set; } // 探测高度上限 (m)
    public string ModelId { get; set; } = "";       // 关联 ModelInfo.Id (3D 模型文件)

    /// <summary>
    /// A sensor unit always has a quantity of 1 and no aerosol type or munition count.
    /// </summary>
    public ScenarioUnit ToScenarioUnit(double posX, double posY, double posZ) =>
        new ScenarioUnit
        {
            SensorSpecId = Id,
            EquipmentRole = (int)EquipmentRole.Detection,
            Quantity = 1,
            PositionX = posX, PositionY = posY, PositionZ = posZ
        };
}
