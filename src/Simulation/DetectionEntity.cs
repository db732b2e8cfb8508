using CounterDrone.Core.Algorithms;

namespace CounterDrone.Core.Simulation;

/// <summary>
/// A detection sensor unit with radar/EO/IR ranges.
/// Tracks per-drone in-range state.
/// </summary>
public class DetectionEntity
{
    private readonly Dictionary<string, bool> _droneStates = new();

    public string Id { get; }
    public DetectionSource Source { get; }
    public string? ModelId { get; }

    // Convenience accessors
    public float PosX => Source.Position.X;
    public float PosY => Source.Position.Y;
    public float PosZ => Source.Position.Z;

    public DetectionEntity(string id, DetectionSource source, string? modelId = null)
    {
        Id = id;
        Source = source;
        ModelId = modelId;
    }

    /// <summary>
    /// Check if a target is within detection range.
    /// Uses visibility attenuation + 3D distance + elevation angle + altitude range.
    /// </summary>
    public bool IsInRange(float targetX, float targetY, float targetZ, float visibility,
        out float effectiveRange)
    {
        // The range is recomputed on every call from the current visibility, so it tracks changing
        // weather.
        effectiveRange = DetectionCalculator.EffectiveRange(
            Source.RadarRange, Source.EORange, Source.IRRange, visibility);

        // A zero or negative range means the sensor sees nothing, and the coverage check is
        // skipped.
        if (effectiveRange <= 0)
            return false;

        return DetectionCalculator.IsInCoverage(
            new Vector3(targetX, targetY, targetZ),
            Source.Position,
            effectiveRange,
            Source.MinElevation, Source.MaxElevation,
            Source.MinDetectAlt, Source.MaxDetectAlt);
    }

    /// <summary>Update drone in-range state. Returns true on rising edge (drone enters range).</summary>
    public bool? UpdateState(string droneId, bool inRange)
    {
        bool wasInRange = _droneStates.TryGetValue(droneId, out var prev) && prev;
        if (inRange)
        {
            _droneStates[droneId] = true;
            // Rising edge: was out, now in
            if (!wasInRange) return true;
        }
        else
        {
            // An unknown drone that is out of range is not added, so the dictionary holds only
            // drones that have been in range at least once.
            if (wasInRange) _droneStates[droneId] = false;
        }
        return null; // no edge
    }

    /// <summary>Is this drone currently in range?</summary>
    public bool IsDetected(string droneId) => _droneStates.TryGetValue(droneId, out var v) && v;
}
