/*
 * Holds static physics helpers, plus ParabolicMotion, a projectile launched at a fixed speed and
 * angle. World axes are X east, Y up and Z north, and compass azimuths are measured from north
 * toward east. The parabolic helpers check their inputs and use ParabolicMotion to solve for
 * angles and flight times, throwing when a target cannot be reached. The air-drop, distance and
 * speed helpers are closed-form formulas. The Gaussian-puff region maps weather to a stability
 * class and gives the spread widths and peak concentration of a released cloud.
 */
using CounterDrone.Core.Models;
using System;
using System.Numerics;

namespace CounterDrone.Core.Algorithms
{
    /// <summary>
    /// 物理运动计算引擎 — 静态物理计算函数。
    /// </summary>
    public static class Kinematics
    {
        #region Wind

        /// <summary>
        /// WindDirection 方位 + 速度 → World 坐标系风速向量。
        /// 罗盘方位角：N=0° E=90° S=180° W=270°
        /// World 轴：X→East, Y→Up, Z→North
        /// </summary>
        public static (float wvx, float wvy, float wvz) WindToVector(WindDirection dir, float speed)
        {
            // Unknown directions fall back to north. Example: NE at 10 m/s gives (7.07, 0, 7.07),
            // and Y is always 0.
            float azimuthDeg = dir switch
            {
                WindDirection.N  => 0f,
                WindDirection.NE => 45f,
                WindDirection.E  => 90f,
                WindDirection.SE => 135f,
                WindDirection.S  => 180f,
                WindDirection.SW => 225f,
                WindDirection.W  => 270f,
                WindDirection.NW => 315f,
                _ => 0f
            };
            float az = azimuthDeg * MathF.PI / 180f;
            return (
                MathF.Sin(az) * speed,
                0f,
                MathF.Cos(az) * speed
            );
        }

        #endregion

        #region Parabolic

        /// <summary>初速 auto-fit — 确定性平射：射程 + 初速度 → 仰角</summary>
        public static float CalculateLaunchAngle(float range, float muzzleVelocity, float heightDiff)
        {
            // Returns, in radians, the lower of the two launch angles that hit a target range
            // meters away and heightDiff meters higher; an out-of-reach target throws.
            if (range <= 0) throw new ArgumentException($"range 必须 > 0，实际: {range}", nameof(range));
            if (muzzleVelocity <= 0) throw new ArgumentException($"muzzleVelocity 必须 > 0，实际: {muzzleVelocity}", nameof(muzzleVelocity));
            
            var r = ParabolicMotion.SolveAngle(range, heightDiff, muzzleVelocity, TrajectoryPreference.Low);
            if (r == null) throw new ArgumentException($"当前参数无法命中目标: range={range}, heightDiff={heightDiff}, v₀={muzzleVelocity}");
            return r.Value;
        }

        /// <summary>射程法 — 已知平射射程，求飞行时间</summary>
        public static float ParabolicTimeOfFlight(float range, float launchAngle, float muzzleVelocity)
        {
            if (range <= 0) throw new ArgumentException($"range 必须 > 0，实际: {range}", nameof(range));
            if (muzzleVelocity <= 0) throw new ArgumentException($"muzzleVelocity 必须 > 0，实际: {muzzleVelocity}", nameof(muzzleVelocity));
            float cosAngle = MathF.Cos(launchAngle);
            // Horizontal speed is constant, so the time is range over v·cos θ. Example: 1000 m at
            // 100 m/s and 45° takes about 14.1 s.
            return range / (muzzleVelocity * cosAngle);
        }

        /// <summary>均平高低法一站式 — 射程已知时直接返回飞行时间</summary>
        public static float ParabolicShellTime(float horizontalDist, float heightDiff, float muzzleVelocity)
        {
            // Both input checks and the unreachable-target exception come from these two calls, so
            // a bad distance or speed throws here too.
            float launchAngle = CalculateLaunchAngle(horizontalDist, muzzleVelocity, heightDiff);
            return ParabolicTimeOfFlight(horizontalDist, launchAngle, muzzleVelocity);
        }

        /// <summary>含 heightDiff 求射程 + 飞行时间</summary>
        public static (float range, float time) ComputeParabolicRange(
            float muzzleVelocity, float launchAngle, float heightDiff)
        {
            if (muzzleVelocity <= 0) throw new ArgumentException($"muzzleVelocity 必须 > 0，实际: {muzzleVelocity}", nameof(muzzleVelocity));
            if (launchAngle <= -MathF.PI / 2f || launchAngle >= MathF.PI / 2f)
                throw new ArgumentException($"launchAngle 必须在 (-π/2, π/2) 内，实际: {launchAngle}", nameof(launchAngle));
            // The shell starts at the origin, so heightDiff is the target's height above the
            // launch point, and Nearest takes the earlier crossing. Example: 100 m/s at 45° with a
            // heightDiff of 0 gives about 1019 m in 14.4 s.
            var ballistic = new ParabolicMotion(muzzleVelocity, launchAngle, 0f, 0f);
            var r = ballistic.ComputeRange(heightDiff, TrajectoryPreference.Nearest);
            if (r == null) throw new ArgumentException(
                $"当前参数无法达到目标高度: heightDiff={heightDiff}, v₀={muzzleVelocity}, θ={launchAngle * 180f / MathF.PI:F1}°");
            return r.Value;
        }

        /// <summary>抛物线最高点高度和时间</summary>
        public static (float maxHeight, float time) ParabolicApex(float muzzleVelocity, float launchAngle)
        {
            if (muzzleVelocity <= 0) throw new ArgumentException($"muzzleVelocity 必须 > 0，实际: {muzzleVelocity}", nameof(muzzleVelocity));
            if (launchAngle <= -MathF.PI / 2f || launchAngle >= MathF.PI / 2f)
                throw new ArgumentException($"launchAngle 必须在 (-π/2, π/2) 内，实际: {launchAngle}", nameof(launchAngle));
            const float g = ParabolicMotion.G;
            float sinAngle = MathF.Sin(launchAngle);
            // A level or downward shot never rises above its start, so its apex is reported as (0,
            // 0). Example: 100 m/s at 30° peaks 127.4 m up after 5.1 s.
            if (sinAngle <= 0f) return (0f, 0f);
            float vy0 = muzzleVelocity * sinAngle;
            float time = vy0 / g;
            return (vy0 * vy0 / (2f * g), time);
        }

        /// <summary>
        /// 抛射位置计算 — 返回 (worldX, altitude, worldZ)。
        /// worldX=新左右，altitude=绝对高度，worldZ=新前后。
        /// </summary>
        public static (float posX, float altitude, float posZ) ParabolicPosition(
            float startX, float startY, float startZ,
            float launchAngle, float azimuth,
            float muzzleVelocity, float time)
        {
            // Launch angle and azimuth are both in radians. The azimuth follows the same compass
            // convention as WindToVector, with sine along X and cosine along Z.
            float cosPitch = MathF.Cos(launchAngle);
            float sinPitch = MathF.Sin(launchAngle);
            const float g = ParabolicMotion.G;
            float horizontalDist = muzzleVelocity * cosPitch * time;
            float posX = startX + horizontalDist * MathF.Sin(azimuth);
            float posZ = startZ + horizontalDist * MathF.Cos(azimuth);
            float posY = startY + muzzleVelocity * sinPitch * time - 0.5f * g * time * time;
            return (posX, posY, posZ);
        }

        #endregion

        #region Airdrop (AirLaunch)

        /// <summary>
        /// 空投(下落)位置 — 投放点 + 载具速度 × 时间 + 重力下落。
        /// 返回 (worldX, altitude, worldZ)。
        /// </summary>
        public static (float posX, float altitude, float posZ) AirDropPosition(
            float startX, float startY, float startZ,
            float carrierVelX, float carrierVelY, float carrierVelZ,
            float time)
        {
            const float g = ParabolicMotion.G;
            float posX = startX + carrierVelX * time;
            // The carrier's velocity becomes the munition's starting velocity, and only Y is
            // pulled down by gravity.
            float posY = startY + carrierVelY * time - 0.5f * g * time * time;
            float posZ = startZ + carrierVelZ * time;
            return (posX, posY, posZ);
        }

        /// <summary>
        /// 空投落地时间 — ½gt² = h → t = sqrt(2h/g)
        /// </summary>
        public static float AirDropFallTime(float releaseAlt, float targetAlt, float carrierVelY = 0f)
        {
            const float g = ParabolicMotion.G;
            float fallDist = releaseAlt - targetAlt;
            if (fallDist <= 0) return 0f;
            // This is the positive root of ½gt² − vy·t − h = 0, so an upward carrier speed
            // lengthens the fall. Example: a 100 m drop from level flight takes about 4.5 s. A
            // release at or below the target returns 0.
            float t = (carrierVelY + MathF.Sqrt(carrierVelY * carrierVelY + 2f * g * fallDist)) / g;
            return t;
        }

        /// <summary>
        /// 方向速度分解 — 将目标方向+速度标量分解为世界坐标系速度向量。
        /// </summary>
        public static (float velX, float velY, float velZ) DirectionVelocity(
            float fromX, float fromY, float fromZ,
            float toX, float toY, float toZ,
            float speed)
        {
            float dx = toX - fromX;
            float dy = toY - fromY;
            float dz = toZ - fromZ;
            float dist = MathF.Sqrt(dx * dx + dy * dy + dz * dz);
            // Points less than 1 cm apart give no usable direction, so a zero velocity is
            // returned.
            if (dist < 0.01f) return (0f, 0f, 0f);
            float factor = speed / dist;
            return (dx * factor, dy * factor, dz * factor);
        }

        /// <summary>
        /// 云雾覆盖连续性 — 子炸弹间距 ≤ 云雾直径
        /// </summary>
        public static float CloudCoverInterval(float cloudDiameter, float targetSpeedKmh, float minInterval = 0.1f)
        {
            float targetSpeedMps = targetSpeedKmh / 3.6f;
            // This is the time the target takes to cross one cloud diameter, never less than
            // minInterval. Example: a 20 m cloud and a target at 72 km/h (20 m/s) give 1 s.
            // Targets at or below 0.1 m/s get minInterval.
            if (targetSpeedMps <= 0.1f) return minInterval;
            return Math.Max(minInterval, cloudDiameter / targetSpeedMps);
        }

        #endregion

        #region Motion (Drone)

        /// <summary>2D 水平欧氏距离</summary>
        public static float Distance2D(float x1, float z1, float x2, float z2)
        {
            // The distance is measured in the horizontal X/Z plane only.
            float dx = x2 - x1;
            float dz = z2 - z1;
            return MathF.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>已知距离 + 速度 → 所需时间</summary>
        public static float TravelTime(float fromX, float fromZ, float toX, float toZ, float speedKmh)
        {
            if (speedKmh <= 0f) throw new ArgumentException("速度必须 > 0", nameof(speedKmh));
            float dist = Distance2D(fromX, fromZ, toX, toZ);
            // Speed is given in km/h and converted to m/s; a zero or negative speed throws.
            return dist / (speedKmh / 3.6f);
        }

        #endregion

        #region Physics3D

        /// <summary>3D 三维欧氏距离</summary>
        public static float Distance3D(float x1, float y1, float z1, float x2, float y2, float z2)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;
            float dz = z2 - z1;
            return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        #endregion

        #region GaussianPuff

        /// <summary>
        /// These are the Pasquill stability classes, from A, the most unstable, to F, the most
        /// stable; each class selects its own coefficients in SigmaY and SigmaZ.
        /// </summary>
        public enum StabilityClass { A, B, C, D, E, F }

        /// <summary>天气类型 + 风速 → 大气稳定度等级</summary>
        public static StabilityClass GetStabilityClass(WeatherType weather, float windSpeed)
        {
            // Sunny weather gives class A for wind up to 5 m/s and class B above that; unknown
            // weather is treated as class D.
            return weather switch
            {
                WeatherType.Sunny => windSpeed <= 5f ? StabilityClass.A : StabilityClass.B,
                WeatherType.Overcast => StabilityClass.D,
                WeatherType.Rain => StabilityClass.D,
                WeatherType.Fog => StabilityClass.E,
                WeatherType.Night => StabilityClass.F,
                _ => StabilityClass.D
            };
        }

        /// <summary>横向扩散系数 σy≈θx — Pasquill-Gifford 经验公式</summary>
        public static float SigmaY(StabilityClass cls, float x)
        {
            float theta = cls switch
            {
                StabilityClass.A => 0.22f, StabilityClass.B => 0.16f,
                StabilityClass.C => 0.11f, StabilityClass.D => 0.08f,
                StabilityClass.E => 0.06f, StabilityClass.F => 0.04f,
                _ => 0.08f
            };
            // Example: class D at 100 m downwind gives 8/√1.01 ≈ 7.96 m.
            return theta * x / MathF.Sqrt(1 + 0.0001f * x);
        }

        /// <summary>垂直扩散系数 σz</summary>
        public static float SigmaZ(StabilityClass cls, float x)
        {
            // Classes A and B grow linearly with distance, while the others level off as distance
            // grows. Example: class D at 100 m gives 6/√1.15 ≈ 5.6 m.
            return cls switch
            {
                StabilityClass.A => 0.20f * x,
                StabilityClass.B => 0.12f * x,
                StabilityClass.C => 0.08f * x / MathF.Sqrt(1 + 0.0002f * x),
                StabilityClass.D => 0.06f * x / MathF.Sqrt(1 + 0.0015f * x),
                StabilityClass.E => 0.03f * x / (1 + 0.0003f * x),
                StabilityClass.F => 0.016f * x / (1 + 0.0003f * x),
                _ => 0.06f * x / MathF.Sqrt(1 + 0.0015f * x),
            };
        }

        /// <summary>瞬发点源高斯峰值: C(0,0,0)=Q/((2π)^1.5·σy²·σz)</summary>
        public static float GaussianPeakConcentration(
            float sourceStrength, float sigmaY, float sigmaZ)
        {
            float denom = MathF.Pow(2f * MathF.PI, 1.5f) * sigmaY * sigmaY * sigmaZ;
            // A near-zero spread returns 0 instead of a huge value. Example: a Q of 1000 with both
            // sigmas at 10 gives 1000/(15.75·1000) ≈ 0.063.
            return denom > 0.001f ? sourceStrength / denom : 0f;
        }

        #endregion

        #region PolygonTest

        /// <summary>射线法判断点是否在凸/凹多边形内部（2D XZ 平面）</summary>
        public static bool PointInPolygon(float px, float pz,
            ReadOnlySpan<(float x, float z)> vertices)
        {
            // Uses the even-odd rule: each edge that straddles the horizontal line through the
            // point and crosses it to the point's right flips inside. j trails i so the last edge
            // closes the ring. The division runs only on straddling edges, whose Z values always
            // differ.
            if (vertices.Length < 3) return false;
            bool inside = false;
            int j = vertices.Length - 1;
            for (int i = 0; i < vertices.Length; i++)
            {
                float xi = vertices[i].x, zi = vertices[i].z;
                float xj = vertices[j].x, zj = vertices[j].z;
                if ((zi > pz) != (zj > pz) &&
                    (px < (xj - xi) * (pz - zi) / (zj - zi) + xi))
                    inside = !inside;
                j = i;
            }
            return inside;
        }

        #endregion
    }

    /// <summary>
    /// 抛物线弹道计算。
    /// 预计算 vx, vy 常量，提供飞行时间/射程/轨迹采样等方法。
    /// </summary>
    public class ParabolicMotion
    {
        public readonly float V0;
        public readonly float Theta;
        public readonly float Y0;
        public readonly float X0;
        /// <summary>
        /// Both velocity components are fixed at construction, and Vx never changes in flight.
        /// </summary>
        public readonly float Vx;
        public readonly float Vy;
        /// <summary>
        /// Gravity in m/s², used by every parabolic formula in this file and by the intercept
        /// calculations.
        /// </summary>
        public const float G = 9.81f;

        public ParabolicMotion(float v0, float theta, float y0 = 0f, float x0 = 0f)
        {
            V0 = v0;
            Theta = theta;
            Y0 = y0;
            X0 = x0;
            Vx = v0 * MathF.Cos(theta);
            Vy = v0 * MathF.Sin(theta);
        }

        /// <summary>飞行时间 t 后的位置(px,py)和速度(vx,vy)</summary>
        public (float px, float py, float vx, float vy) GetState(float t)
        {
            float px = X0 + Vx * t;
            float py = Y0 + Vy * t - 0.5f * G * t * t;
            float curVx = Vx;
            float curVy = Vy - G * t;
            return (px, py, curVx, curVy);
        }

        /// <summary>求解 py = yTarget 的所有正根</summary>
        public float[] GetFlightTimes(float yTarget)
        {
            // Solves Y0 + Vy·t − ½G·t² = yTarget, where yTarget is an absolute height, not one
            // relative to Y0. Only strictly positive roots are kept, in ascending order. Example:
            // a Vy of 50, a Y0 of 0 and a yTarget of 0 give roots of 0 and 10.19, and only 10.19
            // is returned.
            const float halfG = 0.5f * G;
            float negVy = -Vy;
            float c = yTarget - Y0;

            float disc = negVy * negVy - 4f * halfG * c;
            if (disc < 0f) return Array.Empty<float>();

            float sqrtDisc = MathF.Sqrt(disc);
            float t1 = (-negVy - sqrtDisc) / (2f * halfG);
            float t2 = (-negVy + sqrtDisc) / (2f * halfG);

            if (t1 > 0f && t2 > 0f)
                return t1 < t2 ? new[] { t1, t2 } : new[] { t2, t1 };
            if (t1 > 0f) return new[] { t1 };
            if (t2 > 0f) return new[] { t2 };
            return Array.Empty<float>();
        }

        /// <summary>按弹道高度偏好选取飞行时间</summary>
        public float? GetFlightTime(float yTarget, TrajectoryPreference pref)
        {
            var times = GetFlightTimes(yTarget);
            if (times.Length == 0) return null;
            // With one root the preference does not matter. With two, Low and Nearest take the
            // earlier root, and High and Farthest take the later one.
            if (times.Length == 1) return times[0];
            return pref switch
            {
                TrajectoryPreference.Low or TrajectoryPreference.Nearest => times[0],
                TrajectoryPreference.High or TrajectoryPreference.Farthest => times[1],
                _ => times[0]
            };
        }

        /// <summary>
        /// 射程计算。
        /// 返回 (range, flightTime)，yTarget = 垂直偏差；不可达时返回 null。
        /// </summary>
        public (float range, float flightTime)? ComputeRange(float yTarget, TrajectoryPreference pref)
        {
            var t = GetFlightTime(yTarget, pref);
            if (t == null) return null;
            // The range is the horizontal displacement from X0, not an absolute X.
            return (Vx * t.Value, t.Value);
        }

        /// <summary>
        /// 给定射程和弹道高度偏差，求发射角 — 使用二次公式求解。
        /// heightDiff = yTarget - y0，range = 水平距离。
        /// </summary>
        /// <returns>两个可行发射角（弧度），(高角度, 低角度)</returns>
        public static (float highAngle, float lowAngle)? SolveAngles(float range, float heightDiff, float v0)
        {
            if (range <= 0f || v0 <= 0f) return null;
            float v0Sq = v0 * v0;

            // Substituting 1/cos²θ = 1 + tan²θ into the trajectory equation gives a·tan²θ −
            // range·tanθ + (heightDiff + a) = 0, with a = G·range²/(2v0²). A negative discriminant
            // means the target is out of reach. Example: a level target 1000 m away at 100 m/s
            // gives an a of 490.5 and angles of about 50.6° and 39.4°.
            float a = G * range * range / (2f * v0Sq);
            if (a == 0f) return null;
            float b = -range;
            float c = heightDiff + a;
            float disc = b * b - 4f * a * c;
            if (disc < 0f) return null;

            float sqrtDisc = MathF.Sqrt(disc);
            // The + root has the larger tangent, so angle1 is the high angle.
            float tanA1 = (-b + sqrtDisc) / (2f * a);
            float tanA2 = (-b - sqrtDisc) / (2f * a);

            // 反正切保证 cos > 0，角度范围 (-π/2, π/2)
            float angle1 = MathF.Atan(tanA1);
            float angle2 = MathF.Atan(tanA2);
            return (angle1, angle2);
        }

        /// <summary>
        /// 自动选角 — 返回单个发射角，preference 决定高/低角。
        /// </summary>
        public static float? SolveAngle(float range, float heightDiff, float v0, TrajectoryPreference pref)
        {
            var angles = SolveAngles(range, heightDiff, v0);
            if (angles == null) return null;
            // Any preference other than Low yields the high angle.
            float hi = Math.Max(angles.Value.lowAngle, angles.Value.highAngle);
            float lo = Math.Min(angles.Value.lowAngle, angles.Value.highAngle);
            return pref == TrajectoryPreference.Low ? lo : hi;
        }
    }
}
