/*
 * Finds where along a threat route ground sensors first see the target, and how precise that first
 * sighting is. EarliestDetection measures the route and samples it at most every 50 m from its
 * start. For each sample it asks IsInCoverage whether any source with a positive EffectiveRange
 * covers the point, and the first covered sample ends the scan. DetectionSource holds each
 * sensor's position, ranges, limits and accuracy, where float.MaxValue in a limit means no limit.
 */
using CounterDrone.Core.Models;
using System;
using System.Collections.Generic;

namespace CounterDrone.Core.Algorithms
{
    public static class DetectionCalculator
    {
        /// <summary>
        /// Visibility caps only the electro-optical range: when eoRange &gt; 0 the product equals
        /// min(eoRange, visibility), while the radar and infrared ranges pass through unchanged.
        /// Example: radar 1500, EO 5000, IR 3000 and visibility 2000 give an EO range of 2000 and a
        /// result of 3000. The widest of the three ranges is returned, so a source reaches as far
        /// as its best sensor.
        /// </summary>
        public static float EffectiveRange(float radarRange, float eoRange, float irRange, float visibility)
        {
            float r = radarRange;
            float e = eoRange > 0 ? eoRange * Math.Min(1f, visibility / eoRange) : 0f;
            float i = irRange;
            return Math.Max(r, Math.Max(e, i));
        }

        /// <summary>
        /// Returns the arc length of the first detected sample and the accuracy of the most precise
        /// source covering it. Null or empty sources, or a route with fewer than two waypoints,
        /// yield (0, float.MaxValue). A route that no source ever covers yields (float.MaxValue,
        /// float.MaxValue), so callers must check the arc before using it.
        /// </summary>
        public static (float arc, float accuracy) EarliestDetection(
            IReadOnlyList<Waypoint> threatRoute, List<DetectionSource> sources, float visibility)
        {
            if (sources == null || sources.Count == 0 || threatRoute == null || threatRoute.Count < 2)
                return (0f, float.MaxValue);

            // 总路线长度
            float totalLength = 0f;
            // The Y difference counts in each segment, so climbs and descents add to the length.
            for (int i = 0; i < threatRoute.Count - 1; i++)
            {
                float dx = (float)(threatRoute[i + 1].PosX - threatRoute[i].PosX);
                float dy = (float)(threatRoute[i + 1].PosY - threatRoute[i].PosY);
                float dz = (float)(threatRoute[i + 1].PosZ - threatRoute[i].PosZ);
                totalLength += MathF.Sqrt(dx * dx + dy * dy + dz * dz);
            }

            // 采样：每 50m 取一个点
            int numSamples = Math.Max(1, (int)(totalLength / 50.0f) + 1);
            // numSamples intervals span the whole route with a spacing of at most 50 m. Example: a
            // 120 m route gives numSamples 3 and an increment of 40; with the inclusive loop
            // below, the samples fall at arcs 0, 40, 80 and 120. A zero-length route gives one
            // interval of 0, so both samples sit at the start.
            float arcIncrement = totalLength / numSamples;

            // 最佳值
            float bestArc = float.MaxValue;
            float bestAccuracy = float.MaxValue;

            // 预先计算每个检测源的有效探测距离
            var sourceRanges = new (float effectiveRange, DetectionSource source)[sources.Count];
            // A range depends only on its source and the visibility, so it is computed once here
            // and not again for each sample.
            for (int s = 0; s < sources.Count; s++)
            {
                var src = sources[s];
                float effRange = EffectiveRange(src.RadarRange, src.EORange, src.IRRange, visibility);
                sourceRanges[s] = (effRange, src);
            }

            // The <= bound puts the last sample exactly on the route's end.
            for (int step = 0; step <= numSamples; step++)
            {
                float arc = step * arcIncrement;
                var targetPos = RouteGeometry.PositionAt(threatRoute, arc);
                var targetVec = new Vector3(targetPos.x, targetPos.y, targetPos.z);

                for (int s = 0; s < sourceRanges.Length; s++)
                {
                    var (effRange, src) = sourceRanges[s];
                    // A source with no usable sensor range can never cover a point.
                    if (effRange <= 0f) continue;

                    if (IsInCoverage(
                            targetVec,
                            src.Position,
                            effRange,
                            src.MinElevation,
                            src.MaxElevation,
                            src.MinDetectAlt,
                            src.MaxDetectAlt))
                    {
                        // Every covering source in one sample shares the same arc. The first one
                        // sets bestArc, and each later one can only lower the accuracy through the
                        // tie branch, so a smaller Accuracy counts as better.
                        if (arc < bestArc)
                        {
                            bestArc = arc;
                            bestAccuracy = src.Accuracy;
                        }
                        else if (MathF.Abs(arc - bestArc) < 0.001f && src.Accuracy < bestAccuracy)
                        {
                            // 同弧长时取更精确的
                            bestAccuracy = src.Accuracy;
                        }
                    }
                }

                // 一旦找到且无更早的弧长可提前退出
                if (bestArc < float.MaxValue) break;
            }

            // Reached only when no sample was covered; bestAccuracy is also still float.MaxValue
            // at this point.
            if (bestArc == float.MaxValue)
                return (float.MaxValue, float.MaxValue);

            return (bestArc, bestAccuracy);
        }

        /// <summary>
        /// Tests one point against one sensor, with Y as the vertical axis. Range is compared with
        /// the horizontal X/Z distance only, the altitude limits with the target's absolute Y, and
        /// the elevation limits with the angle from the detector up to the target. A limit equal to
        /// float.MaxValue is ignored, which matches DetectionSource's defaults.
        /// </summary>
        public static bool IsInCoverage(Vector3 target, Vector3 detector,
            float effectiveRange, float minElevation, float maxElevation,
            float minDetectAlt, float maxDetectAlt)
        {
            // 水平距离
            float dx = target.X - detector.X;
            float dy = target.Y - detector.Y;
            float dz = target.Z - detector.Z;

            // Comparing squared values rejects far points without taking a square root.
            float horizontalDistSq = dx * dx + dz * dz;
            if (horizontalDistSq > effectiveRange * effectiveRange)
                return false;

            // 高度检查（目标高度必须在最小/最大探测高度之间）
            if (minDetectAlt != float.MaxValue && target.Y < minDetectAlt)
                return false;
            if (maxDetectAlt != float.MaxValue && target.Y > maxDetectAlt)
                return false;

            // 仰角检查（水平距离 > 0 时才计算仰角）
            if (minElevation == float.MaxValue && maxElevation == float.MaxValue)
                return true; // 未限制仰角

            float horizontalDist = MathF.Sqrt(horizontalDistSq);
            if (horizontalDist < 0.0001f)
                return true; // 垂直上方，仰角算 90 度

            // Elevation is in degrees and is negative when the target is below the detector.
            // Example: a target 100 m higher and 100 m away horizontally gives 45.
            float elevation = MathF.Atan2(dy, horizontalDist) * (180f / MathF.PI);

            if (minElevation != float.MaxValue && elevation < minElevation)
                return false;
            if (maxElevation != float.MaxValue && elevation > maxElevation)
                return false;

            return true;
        }

        /// <summary>
        /// A negative accuracy throws; any other value is returned unchanged as the radius.
        /// </summary>
        public static float SpreadRadius(float accuracy)
        {
            if (accuracy < 0f)
                throw new ArgumentException($"accuracy 必须 ≥ 0，实际: {accuracy}", nameof(accuracy));
            // 标准单位: 1 accuracy = 1 meter 标准差
            return accuracy;
        }
    }

    /// <summary>
    /// 地面探测源。
    /// </summary>
    public class DetectionSource
    {
        public Vector3 Position { get; set; }
        public float RadarRange { get; set; }
        public float EORange { get; set; }
        public float IRRange { get; set; }
        /// <summary>
        /// In all four of these limits, float.MaxValue means unset, and IsInCoverage then skips
        /// that check; a new source is therefore limited by its range alone.
        /// </summary>
        public float MinElevation { get; set; } = float.MaxValue;
        public float MaxElevation { get; set; } = float.MaxValue;
        public float MinDetectAlt { get; set; } = float.MaxValue;
        public float MaxDetectAlt { get; set; } = float.MaxValue;
        /// <summary>
        /// Lower is better: EarliestDetection keeps the smallest Accuracy among the sources that
        /// see the first detected point.
        /// </summary>
        public float Accuracy { get; set; }
        public string ModelId { get; set; }
    }
}
