/*
 * Finds where along a threat route a counter-drone munition can meet the drone, given the arc at
 * which the drone is detected and a reaction delay. ComputeHorizontal handles a platform that
 * drops munitions while cruising along the route. Compute handles a ground unit firing a shell at
 * a fixed speed. It scans forward for the first route point the shell can reach in time, refines
 * that point by bisection and scores it with BallisticOver. Both methods return (0, 0, 0) when no
 * intercept is possible.
 */
using CounterDrone.Core.Models;
using System;
using System.Collections.Generic;

namespace CounterDrone.Core.Algorithms
{
    public static class InterceptCalculator
    {
        /// <summary>
        /// 水平投放模式拦截计算——平台沿威胁路线方向巡航，投放弹下落 releaseAlt - targetAlt 进入拦截高度
        /// interceptArc = platformArc + cruiseSpeed * fallTime
        /// timeToIntercept = (interceptArc - detectArc) / vd - reactionTime
        /// </summary>
        public static (float arc, float timeToIntercept, float score) ComputeHorizontal(
            IReadOnlyList<Waypoint> route, float detectArc,
            float droneSpeedKmh, float reactionTime,
            Vector3 platformPos, float cruiseSpeed,
            float releaseAlt, float targetAlt)
        {
            if (route == null || route.Count < 2 || droneSpeedKmh <= 0 || cruiseSpeed <= 0)
                return (0f, 0f, 0f);

            // Drone speed is converted from km/h to m/s.
            float vd = droneSpeedKmh / 3.6f;
            float fallDist = releaseAlt - targetAlt;
            if (fallDist <= 0) return (0f, 0f, 0f);

            // This is a free fall from rest: a 100 m drop takes √(200/9.81) ≈ 4.5 s.
            float fallTime = MathF.Sqrt(2f * fallDist / ParabolicMotion.G);

            // The platform's place on the route is the arc nearest to it; cruising along the route,
            // it carries the munition on by the cruise distance of the fall.
            float plannedArc = RouteGeometry.ArcLengthNearestTo(route, platformPos.X, platformPos.Z);
            float interceptArc = plannedArc + cruiseSpeed * fallTime;

            float totalLength = RouteGeometry.TotalLength(route);
            // The intercept point must lie between the detection point and the route's end.
            if (interceptArc < detectArc || interceptArc > totalLength)
                return (0f, 0f, 0f);

            float travelTime = (interceptArc - detectArc) / vd;
            // The drone must not reach the intercept point before the reaction delay and the fall
            // have both elapsed. Example: with detection at arc 0, a drone at 50 m/s and an
            // intercept arc of 1090, the travel time is 21.8 s. The score slot is always 0 here.
            float effectiveArrival = reactionTime + fallTime;
            if (travelTime < effectiveArrival)
                return (0f, 0f, 0f);

            return (interceptArc, travelTime - reactionTime, 0f);
        }

        /// <summary>
        /// 计算最优拦截弧长和射击时间
        /// </summary>
        public static (float arc, float timeToIntercept, float score) Compute(
            IReadOnlyList<Waypoint> route,
            float detectArc,
            float droneSpeedKmh,
            float reactionTime,
            Vector3 fireUnitPos,
            float muzzleVelocity)
        {
            if (route == null || route.Count < 2 || droneSpeedKmh <= 0 || muzzleVelocity <= 0)
                return (0f, 0f, 0f);

            float totalLength = RouteGeometry.TotalLength(route);
            if (detectArc >= totalLength)
                return (0f, 0f, 0f);

            float vd = droneSpeedKmh / 3.6f;
            float vs2 = muzzleVelocity * muzzleVelocity;
            float g = ParabolicMotion.G;
            float uy = fireUnitPos.Y;

            // F(s) is zero when a shell leaving at the reaction time with exactly muzzleVelocity
            // reaches the route point at arc s just as the drone gets there. It is the squared
            // horizontal distance, plus the squared vertical rise needed against gravity, minus
            // the squared distance the shell's speed covers in that time. A positive value means
            // the shell is too slow for that point; a negative value means it has speed to spare.
            // Arcs the drone reaches before the reaction delay give float.MaxValue.
            float F(float s)
            {
                float persistTime = (s - detectArc) / vd - reactionTime;
                if (persistTime <= 0f)
                    return float.MaxValue;
                var p = RouteGeometry.PositionAt(route, s);
                float px = p.x, py = p.y, pz = p.z;

                float dx = px - fireUnitPos.X;
                float dz = pz - fireUnitPos.Z;
                float hSq = dx * dx + dz * dz;

                float hDiff = py - uy + 0.5f * g * persistTime * persistTime;
                float vSq = hDiff * hDiff;

                return hSq + vSq - vs2 * persistTime * persistTime;
            }

            // 扫描最近根
            float left = detectArc + vd * reactionTime + 0.001f;
            if (left >= totalLength)
                return (0f, 0f, 0f);

            float fLeft = F(left);
            if (fLeft >= float.MaxValue)
                return (0f, 0f, 0f);

            float range = totalLength - left;
            // The remaining route is scanned in 100 steps of at least 0.001 m each. The scan stops
            // at the first arc where F is no longer positive, and that sign change brackets the
            // earliest point the shell can reach.
            float step = range / 100f;
            if (step < 0.001f) step = 0.001f;

            float right = left + step;
            float fRight = 0f;
            while (right <= totalLength)
            {
                fRight = F(right);
                if (fRight >= float.MaxValue || fRight <= 0f)
                    break;
                left = right;
                fLeft = fRight;
                right += step;
            }

            // Reaching this branch means no point before the route's end is reachable.
            if (right > totalLength || fRight >= float.MaxValue)
                return (0f, 0f, 0f);

            // 区间两端均为正时无零点
            if (fRight > 0f && fLeft > 0f) return (0f, 0f, 0f);

            // 二分法找零点
            for (int iter = 0; iter < 30; iter++)
            {
                // Bisection runs for at most 30 rounds. It stops once F is within 0.001 of zero or
                // the bracket is narrower than 0.001 m, and the time it returns is the shell's
                // flight time to the chosen arc.
                float mid = (left + right) / 2f;
                float fMid = F(mid);
                if (MathF.Abs(fMid) < 0.001f || (right - left) < 0.001f)
                {
                    float pt = (mid - detectArc) / vd - reactionTime;
                    return (mid, pt, BallisticOver(fireUnitPos, mid, pt, muzzleVelocity, route));
                }
                if ((fLeft <= 0 && fMid >= 0) || (fLeft >= 0 && fMid <= 0))
                {
                    right = mid;
                    fRight = fMid;
                }
                else
                {
                    left = mid;
                    fLeft = fMid;
                }
            }

            // If 30 rounds do not converge, the midpoint of the bracket is used.
            float midArc = (left + right) / 2f;
            float midPt = (midArc - detectArc) / vd - reactionTime;
            return (midArc, midPt, BallisticOver(fireUnitPos, midArc, midPt, muzzleVelocity, route));
        }

        /// <summary>
        /// 计算抛物线弹道击中某弧长时剩余偏角（上方-正值，下方-负值）
        /// </summary>
        internal static float BallisticOver(Vector3 unit,
            float arc, float ts, float vs,
            IReadOnlyList<Waypoint> wps)
        {
            var p = RouteGeometry.PositionAt(wps, arc);
            float px = p.x, py = p.y, pz = p.z;

            float hDist = MathF.Sqrt(
                (px - unit.X) * (px - unit.X) +
                (pz - unit.Z) * (pz - unit.Z));

            // These are the required velocity components as fractions of vs. The vertical one is
            // the rise to the target plus the gravity drop over ts, and the horizontal one is the
            // horizontal distance, each divided by vs·ts. Atan2 of the two gives the launch
            // elevation in radians, since the common factor cancels. Example: a target 1000 m away
            // at the same height with a ts of 10 s gives atan2(490.5, 1000) ≈ 26°.
            float vertical = (py - unit.Y + 0.5f * ParabolicMotion.G * ts * ts) / (vs * ts);
            float horizontal = hDist / (vs * ts);

            return MathF.Atan2(vertical, horizontal);
        }
    }
}
