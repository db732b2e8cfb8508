using System.Text.Json;
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Simulation;

/// <summary>
/// A prohibited/controlled zone defined by polygon vertices and altitude range.
/// Supports 3D containment check: horizontal polygon + altitude bounds.
/// </summary>
public class ControlZoneEntity
{
    /// <summary>
    /// The polygon is projected onto X/Z because Y is altitude, which is handled separately by
    /// MinAltitude and MaxAltitude.
    /// </summary>
    private readonly (float x, float z)[] _vertices2D;

    public string Id { get; }
    public string Name { get; }
    public List<Vector3> Vertices { get; }
    public float MinAltitude { get; }
    public float MaxAltitude { get; }

    public ControlZoneEntity(string id, string name, string verticesJson, float minAlt, float maxAlt)
    {
        Id = id;
        Name = name;
        MinAltitude = minAlt;
        MaxAltitude = maxAlt;
        // A JSON literal of null gives an empty vertex list instead of an exception. Malformed
        // JSON still throws.
        Vertices = JsonSerializer.Deserialize<List<Vector3>>(verticesJson) ?? new();
        _vertices2D = new (float, float)[Vertices.Count];
        for (int i = 0; i < Vertices.Count; i++)
            _vertices2D[i] = (Vertices[i].X, Vertices[i].Z);
    }

    /// <summary>Check if a 3D point is within this zone (altitude + polygon).</summary>
    public bool ContainsPoint(float x, float y, float z)
    {
        // Both altitude bounds are inclusive: y equal to MinAltitude or MaxAltitude passes on to
        // the polygon test.
        if (y < MinAltitude || y > MaxAltitude) return false;
        return Kinematics.PointInPolygon(x, z, _vertices2D);
    }

    public struct Vector3
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
}
