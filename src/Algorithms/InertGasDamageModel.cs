/*
 * Damages drones only with inert gas: damage builds at a fixed rate per second, 1.5 times faster
 * for piston engines, and the accumulated total maps to damage stages.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms
{
    public class InertGasDamageModel : IDamageModel
    {
        const float DamageRate = 0.15f;

        /// <summary>
        /// Cloud density, exposure time and drone type do not change the result; only the tick
        /// length scales it.
        /// </summary>
        public float CalculateDamage(DroneType droneType,
            PowerType powerType, AerosolType aerosolType,
            float cloudDensity, float exposureTime, float deltaTime)
        {
            if (aerosolType != AerosolType.InertGas) return 0f;
            float pistonMult = powerType == PowerType.Piston ? 1.5f : 1.0f;
            return DamageRate * pistonMult * deltaTime;
        }

        public float RequiredExposureSeconds(DroneType droneType,
            PowerType powerType, AerosolType aerosolType)
        {
            if (aerosolType != AerosolType.InertGas) return float.MaxValue;
            float pistonMult = powerType == PowerType.Piston ? 1.5f : 1.0f;
            // This is the time needed to reach a damage of 1.0, the Destroyed stage: about 6.67 s
            // at the base rate and 4.44 s for piston engines.
            return 1.0f / (DamageRate * pistonMult);
        }

        public DamageStage GetDamageStage(float accumulatedDamage)
        {
            if (accumulatedDamage >= 1.0f) return DamageStage.Destroyed;
            if (accumulatedDamage >= 0.6f) return DamageStage.AttitudeLoss;
            if (accumulatedDamage >= 0.25f) return DamageStage.EngineAnomaly;
            return DamageStage.Normal;
        }
    }
}
