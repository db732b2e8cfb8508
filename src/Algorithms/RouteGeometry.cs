/*
 * Treats a waypoint list as a polyline parameterized by arc length. TotalLength and PositionAt
 * measure segments in 3D with X, Y and Z. ArcLengthNearestTo and TangentAt use only the X-Z plane,
 * so their arc lengths differ from the 3D ones wherever Y changes. TravelTimeTo converts an arc
 * length to seconds.
 */
using System;
using System.Collections.Generic;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms
{
    /// <summary>
    /// 航路几何工具类。
    /// 提供弧长参数化、沿航路插值位置、最近弧长、行进时间与切线方向计算。
    /// </summary>
    public static class RouteGeometry
    {
        /// <summary>
        /// 计算折线航路总长度（米）。
        /// 航路弧长 = Σ(相邻航点 X/Y/Z 3D 距离)。
        /// </summary>
        public static float TotalLength(IReadOnlyList<Waypoint> wps)
        {
            // A null list or fewer than two waypoints has no segment, so the length is 0.
            if (wps == null || wps.Count < 2) return 0f;
            float total = 0f;
            for (int i = 0; i < wps.Count - 1; i++)
            {
                var p1 = wps[i];
                var p2 = wps[i + 1];
                total += Kinematics.Distance3D((float)p1.PosX, (float)p1.PosY, (float)p1.PosZ,
                                                (float)p2.PosX, (float)p2.PosY, (float)p2.PosZ);
            }
            return total;
        }

        /// <summary>
        /// 沿航路获取指定弧长位置的三维坐标（X, Y, Z）。
        /// arcLength 范围 [0, totalLength]，0 返回第一个航点，totalLength 返回最后一个航点。
        /// </summary>
        public static (float x, float y, float z) PositionAt(IReadOnlyList<Waypoint> wps, float arcLength)
        {
            if (wps == null || wps.Count == 0)
                return (0f, 0f, 0f);
            // A single waypoint or a non-positive arc length both give the first waypoint, so
            // negative inputs clamp to the start.
            if (wps.Count == 1 || arcLength <= 0f)
                return ((float)wps[0].PosX, (float)wps[0].PosY, (float)wps[0].PosZ);

            float remaining = arcLength;
            for (int i = 0; i < wps.Count - 1; i++)
            {
                float segLen = Kinematics.Distance3D(
                    (float)wps[i].PosX, (float)wps[i].PosY, (float)wps[i].PosZ,
                    (float)wps[i+1].PosX, (float)wps[i+1].PosY, (float)wps[i+1].PosZ);
                // Segment lengths are subtracted until the target falls inside one. With waypoints
                // at X = 0, 10, 30 and arcLength 15, the first segment leaves 5 remaining, and the
                // second (length 20) gives t = 0.25, so X = 15.
                if (remaining <= segLen)
                {
                    // A segment shorter than 0.0001 returns its start point instead of dividing by
                    // a near-zero length.
                    float t = segLen > 0.0001f ? remaining / segLen : 0f;
                    return ((float)(wps[i].PosX + (wps[i+1].PosX - wps[i].PosX) * t),
                            (float)(wps[i].PosY + (wps[i+1].PosY - wps[i].PosY) * t),
                            (float)(wps[i].PosZ + (wps[i+1].PosZ - wps[i].PosZ) * t));
                }
                remaining -= segLen;
            }
            // Reached only when arcLength exceeds the total length, which clamps the result to the
            // route's end.
            var last = wps[wps.Count - 1];
            return ((float)last.PosX, (float)last.PosY, (float)last.PosZ);
        }

        /// <summary>
        /// 找到折线航路上距离指定 2D 点(x,z) 最近的弧长值。
        /// 逐段求投影落点，取距该点最近者。
        /// </summary>
        public static float ArcLengthNearestTo(IReadOnlyList<Waypoint> wps, float x, float z)
        {
            if (wps == null || wps.Count < 2) return 0f;

            float bestArcLength = 0f;
            float bestDistSq = float.MaxValue;
            float cumulative = 0f;
            for (int i = 0; i < wps.Count - 1; i++)
            {
                float x0 = (float)wps[i].PosX;
                float z0 = (float)wps[i].PosZ;
                float x1 = (float)wps[i+1].PosX;
                float z1 = (float)wps[i+1].PosZ;
                float dx = x1 - x0;
                float dz = z1 - z0;
                // Only X and Z are used, so the arc length returned is a plan-view length and can
                // be shorter than TotalLength's figure on routes that climb.
                float segLenSq = dx * dx + dz * dz;
                float t = 0f;
                if (segLenSq > 0.0001f)
                {
                    // Clamping t to [0, 1] keeps the foot point on the segment. For segment
                    // (0,0)-(10,0) and point (15,3), t = 1.5 clamps to 1, giving a squared
                    // distance of 34 at the segment's end.
                    t = ((x - x0) * dx + (z - z0) * dz) / segLenSq;
                    t = Math.Max(0f, Math.Min(1f, t));
                }
                float px = x0 + dx * t;
                float pz = z0 + dz * t;
                float distSq = (px - x) * (px - x) + (pz - z) * (pz - z);
                // The strict comparison keeps the earlier segment when two distances are equal.
                if (distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    float segLen = (float)Math.Sqrt(segLenSq);
                    bestArcLength = cumulative + t * segLen;
                }
                cumulative += (float)Math.Sqrt(segLenSq);
            }
            return bestArcLength;
        }

        /// <summary>
        /// 计算以指定速度（km/h）行进到给定弧长所需的时间（秒）。
        /// </summary>
        public static float TravelTimeTo(IReadOnlyList<Waypoint> wps, float arcLength, float speedKmh)
        {
            // Zero or negative speed throws. The waypoint list is not read, so the result is
            // arcLength divided by speed.
            if (speedKmh <= 0f) throw new ArgumentException("速度必须 > 0", nameof(speedKmh));
            // km/h to m/s: 36 km/h is 10 m/s, so an arc length of 500 takes 50 s.
            float speedMs = speedKmh / 3.6f;
            return arcLength / speedMs;
        }

        /// <summary>
        /// 计算指定弧长位置航路段的归一化切线方向 (dx, dz)。
        /// 航点不足或航段长度为零时返回 (1, 0)。
        /// </summary>
        public static (float dx, float dz) TangentAt(IReadOnlyList<Waypoint> wps, float arcLength)
        {
            if (wps == null || wps.Count < 2)
            {
                return (1f, 0f);
            }
            if (arcLength < 0f) arcLength = 0f;

            float remaining = arcLength;
            for (int i = 0; i < wps.Count - 1; i++)
            {
                float dx = (float)wps[i + 1].PosX - (float)wps[i].PosX;
                float dz = (float)wps[i + 1].PosZ - (float)wps[i].PosZ;
                float segLen = (float)Math.Sqrt(dx * dx + dz * dz);
                // The last segment is accepted whatever remains, so an arc length past the end
                // returns the final direction. At an exact boundary, remaining equals segLen and
                // the earlier segment's direction wins.
                if (remaining <= segLen || i == wps.Count - 2)
                {
                    // A degenerate segment yields the default (1, 0) rather than a neighbouring
                    // direction.
                    if (segLen < 0.0001f)
                    {
                        return (1f, 0f);
                    }
                    return (dx / segLen, dz / segLen);
                }
                remaining -= segLen;
            }

            // 取最后一段航路的方向
            float lastDx = (float)wps[wps.Count - 1].PosX - (float)wps[wps.Count - 2].PosX;
            float lastDz = (float)wps[wps.Count - 1].PosZ - (float)wps[wps.Count - 2].PosZ;
            float lastLen = (float)Math.Sqrt(lastDx * lastDx + lastDz * lastDz);
            if (lastLen < 0.0001f)
            {
                return (1f, 0f);
            }
            return (lastDx / lastLen, lastDz / lastLen);
        }
    }
}
