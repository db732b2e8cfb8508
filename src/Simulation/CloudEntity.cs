/*
 * CloudEntity wraps a cloud dispersion model with an id, an aerosol type and a creation time. Its
 * position, radius, density, phase and elapsed values are read live from the model on each access,
 * so they change after every Tick. Tick passes time and wind straight to the model. ContainsPoint
 * is a sphere test against the model's EffectiveRadius, which is a separate value from Radius.
 */
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Simulation;

/// <summary>
/// Wraps <see cref="ICloudDispersionModel"/> with additional metadata for reporting.
/// </summary>
public class CloudEntity
{
    public string Id { get; }
    public ICloudDispersionModel Dispersion { get; }
    public AerosolType AerosolType { get; }
    public float CreatedAt { get; }

    public bool IsDissipated => Dispersion.IsDissipated;
    public float PosX => Dispersion.Center.X;
    public float PosY => Dispersion.Center.Y;
    public float PosZ => Dispersion.Center.Z;
    public float Radius => Dispersion.Radius;
    public float Density => Dispersion.CoreDensity;
    public int Phase => Dispersion.Phase;
    public float Elapsed => Dispersion.Elapsed;

    public CloudEntity(string id, AerosolType aerosolType, ICloudDispersionModel dispersion, float createdAt)
    {
        Id = id;
        AerosolType = aerosolType;
        Dispersion = dispersion;
        CreatedAt = createdAt;
    }

    public void Tick(float deltaTime, float windSpeed, WindDirection windDir)
    {
        Dispersion.Tick(deltaTime, windSpeed, windDir);
    }

    /// <summary>Is the given 3D point inside this cloud's effective radius?</summary>
    public bool ContainsPoint(float x, float y, float z)
    {
        // Once the cloud has dissipated, no point counts as inside, whatever the distance.
        if (IsDissipated) return false;
        float dx = x - Dispersion.Center.X;
        float dy = y - Dispersion.Center.Y;
        float dz = z - Dispersion.Center.Z;
        // With the center at (0, 0, 0) and the point at (3, 4, 0), dist is 5. The point is inside
        // when EffectiveRadius is 5 or more, because the comparison includes the boundary.
        float dist = MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        return dist <= Dispersion.EffectiveRadius;
    }
}
