/*
 * Stores a drone specification row in the DroneSpec SQLite table and copies it into a single-unit
 * TargetConfig for a chosen wave.
 */
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Legacy;

[Table("DroneSpec")]
public class DroneSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int TargetType { get; set; }
    public int PowerType { get; set; }
    public double Wingspan { get; set; }
    public double TypicalSpeed { get; set; }
    public double TypicalAltitude { get; set; }

    /// <summary>
    /// Quantity is fixed at 1, and Id and TaskId keep TargetConfig's own defaults, so a caller must
    /// set TaskId before the target belongs to a task.
    /// </summary>
    public TargetConfig ToTargetConfig(string waveId = "default") => new()
    {
        WaveId = waveId, TargetType = TargetType, PowerType = PowerType,
        Quantity = 1, Wingspan = Wingspan, TypicalSpeed = TypicalSpeed,
        TypicalAltitude = TypicalAltitude
    };
}
