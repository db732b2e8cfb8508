/*
 * Dispatches damage calculations to one of three held model instances, chosen by the aerosol type.
 * It also maps accumulated damage to a damage stage through fixed thresholds. Each call forwards
 * its arguments unchanged, so the chosen model sees the same aerosol type it was picked by.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 无人机损伤毁伤判定模型 (第3份文档 + 第4份文档)
/// 根据弹云类型选择对应物理损伤模型
/// </summary>
public class DamageModelRouter : IDamageModel
{
    /// <summary>
    /// Created once per router and reused on every call, so any state these models keep lasts as
    /// long as the router does.
    /// </summary>
    private readonly InertGasDamageModel _inertGas = new();
    private readonly ActiveMaterialDamageModel _activeMaterial = new();
    private readonly ActiveFuelDamageModel _activeFuel = new();

    public float CalculateDamage(
        DroneType droneType, PowerType powerType, AerosolType aerosolType,
        float cloudDensity, float exposureTime, float deltaTime)
    {
        // An aerosol type outside the three handled ones deals zero damage per step instead of
        // throwing.
        return aerosolType switch
        {
            AerosolType.InertGas => _inertGas.CalculateDamage(
                droneType, powerType, aerosolType, cloudDensity, exposureTime, deltaTime),
            AerosolType.ActiveMaterial => _activeMaterial.CalculateDamage(
                droneType, powerType, aerosolType, cloudDensity, exposureTime, deltaTime),
            AerosolType.ActiveFuel => _activeFuel.CalculateDamage(
                droneType, powerType, aerosolType, cloudDensity, exposureTime, deltaTime),
            _ => 0f
        };
    }

    public float RequiredExposureSeconds(
        DroneType droneType, PowerType powerType, AerosolType aerosolType)
    {
        // For an unhandled aerosol type, float.MaxValue stands for an exposure that is never
        // enough.
        return aerosolType switch
        {
            AerosolType.InertGas => _inertGas.RequiredExposureSeconds(
                droneType, powerType, aerosolType),
            AerosolType.ActiveMaterial => _activeMaterial.RequiredExposureSeconds(
                droneType, powerType, aerosolType),
            AerosolType.ActiveFuel => _activeFuel.RequiredExposureSeconds(
                droneType, powerType, aerosolType),
            _ => float.MaxValue
        };
    }

    /// <summary>
    /// 根据累积损伤判定毁伤等级 (第4份文档第2.3节阈值).
    /// </summary>
    public DamageStage GetDamageStage(float accumulatedDamage)
    {
        // The thresholds are checked from highest to lowest, so the first match wins. For example,
        // 0.7 fails the 1.0 check and then meets 0.6, giving AttitudeLoss.
        if (accumulatedDamage >= 1.0f) return DamageStage.Destroyed;
        if (accumulatedDamage >= 0.6f) return DamageStage.AttitudeLoss;
        if (accumulatedDamage >= 0.25f) return DamageStage.EngineAnomaly;
        return DamageStage.Normal;
    }
}
