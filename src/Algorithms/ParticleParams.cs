/*
 * Two particle scale factors, both defaulting to 1.
 */
namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 粒子效果参数
/// </summary>
public class ParticleParams
{
    public float Opacity { get; set; } = 1;
    public float SizeMultiplier { get; set; } = 1;
}
