/*
 * Defines the drone target kinds and the target group row stored in TargetConfig, with TaskId
 * indexed so a task's targets can be looked up.
 */
using SQLite;

namespace CounterDrone.Core.Models;

public enum TargetType { Rotor = 0, FixedWing = 1, Electric = 2, Piston = 3, HighSpeed = 4 }

[Table("TargetConfig")]
public class TargetConfig
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [Indexed]
    public string TaskId { get; set; } = string.Empty;
    public string WaveId { get; set; } = string.Empty;
    /// <summary>
    /// The type is stored as an int taken from the TargetType enum. The enum is fully qualified
    /// here because the property has the same name.
    /// </summary>
    public int TargetType { get; set; } = (int)CounterDrone.Core.Models.TargetType.Rotor;
    public int Quantity { get; set; } = 1;
    public int PowerType { get; set; } = 0;
    public double Wingspan { get; set; } = 1.2;
    public double TypicalSpeed { get; set; } = 60;
    public double TypicalAltitude { get; set; } = 300;
}
