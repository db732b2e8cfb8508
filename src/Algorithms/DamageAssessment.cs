/*
 * Computes how far a straight movement segment from p1 to p2 runs inside a sphere around (cx, cy,
 * cz). It intersects the segment with the sphere and clamps the crossing to the segment's own
 * ends.
 */
using System;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 弹云对无人机生存安全风险与对无人机损伤分析计算公式
/// (《弹云对无人机生存安全风险与对无人机损伤分析计算公式v0.2》)
/// </summary>
public static class DamageAssessment
{
    /// <summary>
    /// 无人机运动路线在弹云球体内的长度计算 (《计算公式》第六节).
    /// </summary>
    public static float PathInSphere(
        float p1x, float p1y, float p1z,
        float p2x, float p2y, float p2z,
        float cx, float cy, float cz,
        float radius)
    {
        var dx = p2x - p1x; var dy = p2y - p1y; var dz = p2z - p1z;
        var length = MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        // A zero-length step has no direction and would make a = 0 in the quadratic, so it returns
        // 0.
        if (length < 0.0001f) return 0f;

        var fx = p1x - cx; var fy = p1y - cy; var fz = p1z - cz;
        var a = dx * dx + dy * dy + dz * dz;
        var b = 2f * (dx * fx + dy * fy + dz * fz);
        var c = fx * fx + fy * fy + fz * fz - radius * radius;
        var disc = b * b - 4f * a * c;
        // Points p1 + t·d for t in [0,1] satisfy a·t² + b·t + c = 0 on the sphere surface. A
        // negative discriminant means the line misses the sphere, and zero means it only touches
        // it; both give 0.
        if (disc <= 0) return 0f;

        var sqrtDisc = MathF.Sqrt(disc);
        var tEnter = (-b - sqrtDisc) / (2f * a);
        var tExit = (-b + sqrtDisc) / (2f * a);

        // Clamping keeps only the part inside [0,1]. For example, from (-10,0,0) to (10,0,0) with
        // radius 5 at the origin, t runs from 0.25 to 0.75, giving 0.5 × 20 = 10 m.
        tEnter = Math.Max(0, tEnter);
        tExit = Math.Min(1, tExit);
        if (tEnter >= tExit) return 0f;

        return (tExit - tEnter) * length;
    }
}
