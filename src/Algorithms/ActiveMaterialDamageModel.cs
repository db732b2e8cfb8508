/*
 * Models ActiveMaterial damage as one burst followed by a steady residual rate, and returns zero
 * for other aerosols.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms;

public class ActiveMaterialDamageModel : IDamageModel
{
    private const float BurstDamage = 0.85f;      // 起爆爆点伤害
    private const float ResidualRate = 0.05f;     // 残随云团伤害率/s
    /// <summary>
    /// This flag is per instance. The first matching CalculateDamage call sets it and nothing in
    /// the class clears it, so an instance gives the burst only once, whichever drone or step calls
    /// it.
    /// </summary>
    private bool _triggered;

    public float CalculateDamage(
        DroneType droneType, PowerType powerType, AerosolType aerosolType,
        float cloudDensity, float exposureTime, float deltaTime)
    {
        if (aerosolType != AerosolType.ActiveMaterial) return 0f;

        if (!_triggered)
        {
            _triggered = true;
            float powerMul = powerType == PowerType.Jet ? 1.3f : 1.0f;
            // The burst ignores deltaTime and density: it is 0.85, or 0.85 × 1.3 = 1.105 for Jet
            // power.
            return BurstDamage * powerMul;
        }
        return ResidualRate * deltaTime;
    }

    public float RequiredExposureSeconds(DroneType droneType, PowerType powerType, AerosolType aerosolType)
    {
        if (aerosolType != AerosolType.ActiveMaterial) return float.MaxValue;
        float powerMul = powerType == PowerType.Jet ? 1.3f : 1.0f;
        float singleHit = BurstDamage * powerMul;
        if (singleHit >= 1f) return 0f;
        // For non-jet power this is (1 − 0.85) / 0.05 = 3 s after the burst. A Jet burst already
        // reaches 1.105, so the check above returns 0.
        return (1f - singleHit) / ResidualRate;
    }

    public DamageStage GetDamageStage(float accumulatedDamage)
    {
        if (accumulatedDamage >= 1f) return DamageStage.Destroyed;
        if (accumulatedDamage >= 0.5f) return DamageStage.AttitudeLoss;
        if (accumulatedDamage >= 0.2f) return DamageStage.EngineAnomaly;
        return DamageStage.Normal;
    }
}
