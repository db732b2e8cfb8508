/*
 * One row of recorded simulation state: position, rotation and a JSON state blob for an entity at
 * a given frame and time.
 */
using SQLite;

namespace CounterDrone.Core.Models;

/// <summary>
/// 仿真帧数据
/// </summary>
[Table("SimFrameRecord")]
public class SimFrameRecord
{
    /// <summary>
    /// SQLite assigns this Id on insert, and the table has no uniqueness rule on scenario, frame
    /// and entity.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public string ScenarioId { get; set; } = string.Empty;
    public int FrameIndex { get; set; }
    public double Timestamp { get; set; }
    public int EntityType { get; set; }  // EntityType 枚举
    public string EntityId { get; set; } = string.Empty;
    public double PosX { get; set; }
    public double PosY { get; set; }
    public double PosZ { get; set; }
    public double RotX { get; set; }
    public double RotY { get; set; }
    public double RotZ { get; set; }
    public string StateData { get; set; } = "{}";  // JSON 额外状态
}
