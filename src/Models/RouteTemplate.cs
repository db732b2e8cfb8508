/*
 * A named route shape whose coordinates live in WaypointsJson for storage and in the ignored
 * Waypoints list for use. ToWaypoints builds simulation waypoints from that list.
 */
using SQLite;
using System.Collections.Generic;
using System.Text.Json;

namespace CounterDrone.Core.Models;

/// <summary>
/// 航线模板定义 — 编队内无人机共享的航路点集合
/// 存储于数据库, Waypoints 以 JSON 持久化
/// </summary>
[Table("RouteTemplate")]
public class RouteTemplate
{
    [PrimaryKey]
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string WaypointsJson { get; set; } = "[]";

    [Ignore]
    public List<WaypointCoord> Waypoints { get; set; } = new();

    /// <summary>
    /// Reads only the Waypoints list, so it must already hold the coordinates. Every point gets the
    /// same speed and an Altitude equal to Y, while OrderIndex stays 0 and ScenarioId and WaveId
    /// are not set.
    /// </summary>
    public List<Waypoint> ToWaypoints(double speed)
    {
        var list = new List<Waypoint>();
        foreach (var w in Waypoints)
        {
            list.Add(new Waypoint
            {
                PosX = w.X,
                PosY = w.Y,
                PosZ = w.Z,
                Altitude = w.Y,
                Speed = speed
            });
        }
        return list;
    }
}

public class WaypointCoord
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
}
