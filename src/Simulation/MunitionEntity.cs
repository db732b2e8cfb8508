/*
 * Moves one munition along a ballistic path set by launch angle and speed from its origin, and
 * snaps it to the aim point once its flight time has passed. The constructor fixes the origin, aim
 * point, speed, angles and the absolute ArrivalTime. Each Update advances the local elapsed time,
 * takes the position from Kinematics.ParabolicPosition and computes the velocity directly, until
 * HasArrived is set. Before the first Update, Velocity is zero.
 */
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Simulation;

/// <summary>
/// 飞行中的弹药：以发射角和初速沿抛物线弹道从发射点飞向瞄准点，
/// 经 flightDuration 到达瞄准点（落点即云团生成点）。
/// </summary>
public class MunitionEntity
{
    private readonly float _originX, _originY, _originZ;
    private readonly float _targetX, _targetY, _targetZ;
    private readonly float _muzzleVelocity, _launchAngle, _azimuth, _flightDuration;
    private float _elapsed;

    public string Id { get; }
    public AerosolType AerosolType { get; }
    public float PosX { get; private set; }
    public float PosY { get; private set; }
    public float PosZ { get; private set; }
    public (float vx, float vy, float vz) Velocity { get; private set; }
    public bool HasArrived { get; private set; }
    public float ArrivalTime { get; }

    /// <summary>
    /// 规划已把瞄准点取在抛撒高度，并按发射角与初速解出飞行时间，故空基与地基弹药沿同一抛物线弹道飞行；
    /// platformType 与 disperseHeight 不改变弹道。
    /// </summary>
    public MunitionEntity(string id, PlatformType platformType, AerosolType aerosolType,
        float originX, float originY, float originZ,
        float targetX, float targetY, float targetZ,
        float muzzleVelocity, float disperseHeight, float launchTime, float launchAngle, float flightDuration)
    {
        Id = id;
        AerosolType = aerosolType;
        (_originX, _originY, _originZ) = (originX, originY, originZ);
        (_targetX, _targetY, _targetZ) = (targetX, targetY, targetZ);
        (PosX, PosY, PosZ) = (originX, originY, originZ);
        _muzzleVelocity = muzzleVelocity;
        _launchAngle = launchAngle;
        // 方位角自 +Z 量向 +X，与 Kinematics.ParabolicPosition 一致
        _azimuth = MathF.Atan2(targetX - originX, targetZ - originZ);
        _flightDuration = flightDuration;
        // ArrivalTime is absolute simulation time, while the flight itself is timed by _elapsed,
        // which starts at 0.
        ArrivalTime = launchTime + flightDuration;
    }

    public void Update(float deltaTime)
    {
        if (HasArrived) return;
        _elapsed += deltaTime;
        // 到达时刻落点取瞄准点本身，消除弹道解的亚米级误差
        if (_elapsed >= _flightDuration)
        {
            (PosX, PosY, PosZ) = (_targetX, _targetY, _targetZ);
            Velocity = (0f, 0f, 0f);
            HasArrived = true;
            return;
        }

        (PosX, PosY, PosZ) = Kinematics.ParabolicPosition(_originX, _originY, _originZ,
            _launchAngle, _azimuth, _muzzleVelocity, _elapsed);
        // Horizontal speed v·cos θ is split by azimuth; vertical speed is v·sin θ − G·t. With v =
        // 100 and θ = 30°, horizontal speed is 86.6 and vertical speed at t = 2 s is 50 − 2G.
        float horizontal = _muzzleVelocity * MathF.Cos(_launchAngle);
        Velocity = (horizontal * MathF.Sin(_azimuth),
            _muzzleVelocity * MathF.Sin(_launchAngle) - ParabolicMotion.G * _elapsed,
            horizontal * MathF.Cos(_azimuth));
    }
}
