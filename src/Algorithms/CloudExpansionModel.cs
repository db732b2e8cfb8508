using System;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 弹云扩散模型 (第5份文档第二节+第三节).
/// 两阶段膨胀计算：
///   初始膨胀 R0 = 3.3 * B^0.32 (m), B=战斗部药量(kg)
///   湍流扩散: R = R0 + k * sqrt(t), k=33.167 m/s^0.5
///   有效浓度: C > Ceff时R增大
/// </summary>
public class CloudExpansionModel
{
    private readonly AmmunitionSpec _ammo;
    private readonly CombatScene _env;
    private readonly float _initialRadius;

    public CloudExpansionModel(AmmunitionSpec ammo, CombatScene env)
    {
        _ammo = ammo;
        _env = env;

        // The burst charge must be positive because MathF.Pow of zero or a negative base would
        // give a zero or NaN starting radius.
        var burstKg = (float)ammo.BurstChargeKg;
        if (burstKg <= 0)
            throw new ArgumentException($"BurstChargeKg 必须 > 0，实际: {burstKg}", nameof(ammo));

        // 初始膨胀 R0 = 3.3 * B^0.32
        _initialRadius = 3.3f * MathF.Pow(burstKg, 0.32f);
    }

    public float InitialRadius => _initialRadius;

    /// <summary>
    /// 最终扩散半径 (第5份文档第三节: R0 + kt^0.5).
    /// </summary>
    public float TurbulentRadius => RadiusAt(Phase2Duration);

    /// <summary>
    /// 湍流系数 k (第5份文档: 33.167 m/s^0.5).
    /// </summary>
    public float TurbulentExpansionK => (float)_ammo.TurbulentExpansionK;

    /// <summary>
    /// 阶段2持续时间 (第5份文档: ~0.2s).
    /// </summary>
    public float Phase2Duration => (float)_ammo.Phase2Duration;

    /// <summary>
    /// 指定时刻的弹云半径.
    /// </summary>
    public float RadiusAt(float elapsedSeconds)
    {
        // Times at or before the burst give the initial radius, so time is never negative inside
        // the square root.
        if (elapsedSeconds <= 0)
            return _initialRadius;

        var phase2 = Phase2Duration;

        // Phase 2 grows as R0 + k*sqrt(t). For example, R0 = 3.3 and k = 33.167 at t = 0.04 s give
        // 3.3 + 6.63 = 9.93 m.
        if (elapsedSeconds <= phase2)
        {
            // 阶段2: 湍流扩散
            return _initialRadius + TurbulentExpansionK * MathF.Sqrt(elapsedSeconds);
        }

        // 阶段3: 有效拓展
        var windSpeed = (float)_env.WindSpeed;
        // Phase 3 measures downwind travel after phase 2. With no wind, the radius stays at the
        // end-of-phase-2 value.
        var windDisplacement = windSpeed * (elapsedSeconds - phase2);
        if (windDisplacement <= 0)
            return _initialRadius + TurbulentExpansionK * MathF.Sqrt(phase2);

        // 使用稳定度类别计算扩散系数
        var stability = Kinematics.GetStabilityClass(
            (WeatherType)_env.WeatherType, windSpeed);
        var sy = Kinematics.SigmaY(stability, windDisplacement);
        var sz = Kinematics.SigmaZ(stability, windDisplacement);

        var cPeak = Kinematics.GaussianPeakConcentration(
            (float)_ammo.SourceStrength, sy, sz);

        var ceff = (float)_ammo.EffectiveConcentration;

        // 基础扩散半径
        var turbulentR = _initialRadius + TurbulentExpansionK * MathF.Sqrt(phase2);

        // Below the effective concentration, the cloud keeps the phase-2 radius and gains no extra
        // spread.
        if (cPeak <= ceff)
        {
            return turbulentR;
        }

        // 有效拓展: 高浓度区域向外扩展
        var avgSigma = (sy + sz) / 2;
        // This is the distance at which a Gaussian with spread avgSigma falls from cPeak to ceff.
        // The logarithm is positive here because cPeak > ceff.
        return turbulentR + avgSigma * MathF.Sqrt(2f * MathF.Log(cPeak / ceff));
    }

    /// <summary>
    /// 指定时刻的弹云密度.
    /// </summary>
    public float DensityAt(float elapsedSeconds)
    {
        var radius = RadiusAt(elapsedSeconds);
        var volume = (4f / 3f) * MathF.PI * radius * radius * radius;
        // A near-zero volume would make the division blow up, so the core density is used instead.
        if (volume <= 0.001f) return (float)_ammo.CoreDensity;
        return (float)_ammo.SourceStrength / volume;
    }

    /// <summary>
    /// 评估覆盖指定长度路线的纵向所需的弹药数量.
    /// 计算公式: 向上取整 (路线纵向长度 / 单个弹药有效扩散直径).
    /// </summary>
    /// <param name="requiredCoverage">路线纵向长度(m).</param>
    /// <param name="spacing">弹云间距(m). 若为 null, 默认使用弹云直径.</param>
    /// <returns>所需弹药数量.</returns>
    public int RoundsNeeded(float requiredCoverage, float? spacing = null)
    {
        // The default spacing is one full cloud diameter at the end of phase 2.
        var spacingVal = spacing ?? (2f * TurbulentRadius);
        if (spacingVal <= 0) return 1;

        // For example, 100 m of coverage at 30 m spacing gives ceil(3.33) = 4 rounds. The result
        // is always at least 1, even for zero or negative coverage.
        var needed = (int)MathF.Ceiling(requiredCoverage / spacingVal);
        return Math.Max(1, needed);
    }

    /// <summary>
    /// 计算弹云膨胀到目标半径所需的时间.
    /// </summary>
    public float TimeToReach(float radius)
    {
        // This inverts the phase-2 formula only. It ignores the phase-2 time limit and phase-3
        // spread.
        if (radius <= _initialRadius) return 0f;
        var k = TurbulentExpansionK;
        // 简化: 假设仅湍流扩散
        return (radius - _initialRadius) * (radius - _initialRadius) / (k * k);
    }
}
