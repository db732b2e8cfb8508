/*
 * SQLite row for one route point of a wave, with position, altitude and speed, ordered by
 * OrderIndex.
 */
using SQLite;
using System;

namespace CounterDrone.Core.Models;

/// <summary>
/// 仿真航点
/// </summary>
[Table("Waypoint")]
public class Waypoint
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [Indexed]
    public string ScenarioId { get; set; } = string.Empty;
    public string WaveId { get; set; } = string.Empty;

    [NotNull]
    public int OrderIndex { get; set; }
    public double PosX { get; set; }
    public double PosY { get; set; }
    public double PosZ { get; set; }
    public double Altitude { get; set; }
    /// <summary>
    /// DroneWave.GetArrivalTime divides this value by 3.6, treating it as km/h.
    /// </summary>
    public double Speed { get; set; }
}
