/*
 * Keeps a named route in the RouteTemplate table and converts the in-memory Waypoints list into
 * Waypoint objects that all share one speed.
 */
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Legacy;

[Table("RouteTemplate")]
public class RouteTemplate
{
    [PrimaryKey]
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>
    /// The text column defaults to "[]". The Ignore-marked Waypoints list below is the only thing
    /// ToWaypoints reads, and nothing here fills it from this text.
    /// </summary>
    public string WaypointsJson { get; set; } = "[]";

    [Ignore]
    public List<WaypointCoord> Waypoints { get; set; } = new();

    public List<Waypoint> ToWaypoints(double speed)
    {
        var list = new List<Waypoint>();
        // Y is used both as PosY and as Altitude, so a coordinate's Y serves as its height. An
        // empty list gives an empty result.
        foreach (var c in Waypoints)
            list.Add(new Waypoint { PosX = c.X, PosY = c.Y, PosZ = c.Z, Altitude = c.Y, Speed = speed });
        return list;
    }
}

public class WaypointCoord { public double X { get; set; } public double Y { get; set; } public double Z { get; set; } }
