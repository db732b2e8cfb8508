using SQLite;

namespace CounterDrone.Core.Models;

/// <summary>
/// 无人机型谱定义 (v1.0 数据库字段设计 2.2.1)
/// </summary>
[Table("DroneSpec")]
public class DroneSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";             // UUID, 必填
    public string Name { get; set; } = "";           // 必填
    public string Model { get; set; } = "";
    public int DroneType { get; set; }               // DroneType 枚举
    public int PowerType { get; set; }               // PowerType 枚举
    public string Description { get; set; } = "";
    public double Wingspan { get; set; }             // m
    public double TypicalSpeed { get; set; }         // m/s
    public double TypicalAltitude { get; set; }      // m
    public string ModelId { get; set; } = "";        // 关联 ModelInfo.Id (3D 模型文件)

    /// <summary>
    /// Produces a single-drone batch tied to this spec. ScenarioId is left empty for the caller to
    /// set.
    /// </summary>
    public ScenarioDrone ToScenarioDrone(string waveId = "default") =>
        new ScenarioDrone { DroneSpecId = Id, WaveId = waveId, Quantity = 1 };
}
