/*
 * Contract for turning cloud exposure into damage: per-step damage, the exposure time a drone
 * needs, and the stage reached by accumulated damage.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms
{
    public interface IDamageModel
    {
        float CalculateDamage(DroneType droneType, PowerType powerType, AerosolType aerosolType,
                              float cloudDensity, float exposureTime, float deltaTime);

        float RequiredExposureSeconds(DroneType droneType, PowerType powerType, AerosolType aerosolType);

        DamageStage GetDamageStage(float accumulatedDamage);
    }
}
