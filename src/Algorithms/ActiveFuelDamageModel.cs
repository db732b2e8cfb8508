/*
 * Computes ActiveFuel aerosol damage whose rate grows exponentially with exposure time, scaled
 * 1.5× for HighSpeed drones; any other aerosol gets zero. RequiredExposureSeconds inverts the
 * integral of that rate to reach damage 1, and GetDamageStage turns accumulated damage into a
 * stage.
 */
using CounterDrone.Core.Models;
using System;

namespace CounterDrone.Core.Algorithms;

public class ActiveFuelDamageModel : IDamageModel
{
    // 指数函数参数
    private const float BaseRate = 0.02f;   // 基础伤害率 2%/s
    private const float ExpFactor = 0.3f;   // 指数增长因子

    public float CalculateDamage(
        DroneType droneType, PowerType powerType, AerosolType aerosolType,
        float cloudDensity, float exposureTime, float deltaTime)
    {
        if (aerosolType != AerosolType.ActiveFuel) return 0f;

        // 伤害率 = BaseRate × exp(x × ExpFactor)
        // x 为已暴露时间
        float x = exposureTime;
        // At exposureTime 0 the rate is 0.02/s, and at 10 s it is 0.02 × e^3 ≈ 0.40/s. Past about
        // 309 s the float result becomes infinity.
        float ratePerSecond = BaseRate * (float)Math.Exp(x * ExpFactor);

        // 高速机增强
        float speedMul = droneType == DroneType.HighSpeed ? 1.5f : 1.0f;

        // Each step uses the rate at the current exposure time times deltaTime, so the summed
        // steps approximate the integral that RequiredExposureSeconds solves.
        return ratePerSecond * deltaTime * speedMul;
    }

    public float RequiredExposureSeconds(DroneType droneType, PowerType powerType, AerosolType aerosolType)
    {
        if (aerosolType != AerosolType.ActiveFuel) return float.MaxValue;

        float speedMul = droneType == DroneType.HighSpeed ? 1.5f : 1.0f;
        float k = BaseRate * speedMul;
        // Setting the integral of k·e^(0.3t) from 0 to T equal to 1 gives T = ln(1 + 0.3/k)/0.3.
        // For k = 0.02 that is ln 16 / 0.3 ≈ 9.24 s, and for HighSpeed (k = 0.03) it is ln 11 /
        // 0.3 ≈ 7.99 s.
        return (float)Math.Log(1f + ExpFactor / k) / ExpFactor;
    }

    public DamageStage GetDamageStage(float accumulatedDamage)
    {
        if (accumulatedDamage >= 1f) return DamageStage.Destroyed;
        if (accumulatedDamage >= 0.6f) return DamageStage.AttitudeLoss;
        // ExpFactor doubles here as the 0.3 damage threshold.
        if (accumulatedDamage >= ExpFactor) return DamageStage.EngineAnomaly;
        return DamageStage.Normal;
    }
}
