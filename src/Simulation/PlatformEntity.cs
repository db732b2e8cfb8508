/*
 * One launch channel at a fixed deployed position whose only changing state is a cooldown counter:
 * Release starts it, Update counts it down, and Ready holds once it is at zero or below.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Simulation;

/// <summary>
/// 发射平台的单个通道：位于部署位置，发射后按型谱冷却时间冷却。
/// </summary>
public class PlatformEntity
{
    private readonly float _cooldown;
    /// <summary>
    /// Starts at 0, so a new platform is ready at once.
    /// </summary>
    private float _cooldownLeft;

    public string Id { get; }
    public PlatformType? PlatformType { get; }
    public AerosolType? AerosolType { get; }
    public float PosX { get; }
    public float PosY { get; }
    public float PosZ { get; }
    public string? ModelId { get; }

    public bool Ready => _cooldownLeft <= 0f;
    public PlatformState State => Ready ? PlatformState.ReadyToRelease : PlatformState.Idle;
    /// <summary>部署后静止不动</summary>
    public (float vx, float vy, float vz) CurrentVelocity => (0f, 0f, 0f);

    public PlatformEntity(string id, LaunchPlatformSpec spec, ScenarioUnit unit)
    {
        Id = id;
        PlatformType = (Models.PlatformType)spec.PlatformType;
        AerosolType = (Models.AerosolType?)unit.AerosolType;
        PosX = (float)unit.PositionX;
        PosY = (float)unit.PositionY;
        PosZ = (float)unit.PositionZ;
        ModelId = string.IsNullOrEmpty(spec.ModelId) ? null : spec.ModelId;
        _cooldown = (float)spec.Cooldown;
    }

    /// <summary>发射一发，进入冷却</summary>
    public void Release() => _cooldownLeft = _cooldown;

    public void Update(float deltaTime)
    {
        // Counts down only while positive, so it may end below zero, which still counts as ready.
        // A 3 s cooldown with 0.4 s ticks reaches −0.2 after 8 updates.
        if (_cooldownLeft > 0f) _cooldownLeft -= deltaTime;
    }
}
