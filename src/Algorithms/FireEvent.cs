/*
 * Plain record of one shot: its time, platform index, target point, muzzle velocity, launch angle
 * and flight time.
 */
namespace CounterDrone.Core.Algorithms;

public class FireEvent
{
    public float FireTime;
    public int PlatformIndex;
    public float TargetX, TargetY, TargetZ;
    public float MuzzleVelocity;
    public float LaunchAngle;
    public float FlightDuration;
}
