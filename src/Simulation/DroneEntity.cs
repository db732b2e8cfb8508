/*
 * Holds a drone's position and moves it along its waypoints by arc length. The constructor shifts
 * the whole route by a formation or swarm offset and precomputes segment and cumulative lengths.
 * Each Update call adds distance and interpolates inside the segment that contains it. Update
 * stops moving the drone once its status leaves Flying, which happens on arrival, destruction
 * through ApplyDamage, or MarkZoneIntruded.
 */
using System;
using System.Collections.Generic;
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Simulation
{
    /// <summary>
    /// 飞行中的无人机实体。
    /// 在参考点相对坐标系内沿航路点线性插值飞行；阵形模式支持横向/纵向
    /// 两轴展开，蜂群模式叠加伪随机偏移。
    /// </summary>
    public class DroneEntity
    {
        /// <summary>
        /// 已飞行弧长(m)。以航路段弧长累积量为进度量。
        /// </summary>
        private float _traveledArc;

        /// <summary>预计算总弧长(m)，避免每帧重算。</summary>
        private readonly float _totalArc;

        /// <summary>第 i 段航路点到 i+1 的 3D 距离(m)。</summary>
        private readonly float[] _segLen;

        /// <summary>0..i 段累积弧长。</summary>
        private readonly float[] _cumArc;

        public string Id { get; }
        public string WaveId { get; }
        public DroneType DroneType { get; }
        public PowerType PowerType { get; }
        public float Wingspan { get; }

        public float ExposureTime { get; set; }

        public float CruiseSpeed { get; }
        public string ModelId { get; }
        public List<Waypoint> Route { get; }

        public float PosX { get; private set; }
        public float PosY { get; private set; }
        public float PosZ { get; private set; }
        public DroneStatus Status { get; private set; }

        public float PrevX { get; private set; }
        public float PrevY { get; private set; }
        public float PrevZ { get; private set; }

        /// <summary>
        /// Health starts at 1.0. ApplyDamage clamps it at 0 and marks the drone destroyed there.
        /// </summary>
        public float Hp { get; private set; } = 1.0f;

        public float TraveledArc => _traveledArc;
        public float TotalArc => _totalArc;
        /// <summary>
        /// _traveledArc is not clamped on arrival, so Progress can end slightly above 1. It returns
        /// 0 for a zero-length route.
        /// </summary>
        public float Progress => _totalArc > 0 ? _traveledArc / _totalArc : 0f;

        /// <summary>
        /// 构造：由机型参数与航路点初始化，并按阵形模式平移航路。
        /// </summary>
        public DroneEntity(
            string id,
            string waveId,
            DroneSpec spec,
            List<Waypoint> route,
            int lateralIndex,
            float lateralSpacing,
            int longitudinalIndex,
            float longitudinalSpacing,
            FormationMode mode,
            int lateralAxis = 2,
            int longitudinalAxis = 0)
        {
            Id = id;
            WaveId = waveId;
            DroneType = (DroneType)spec.DroneType;
            PowerType = (PowerType)spec.PowerType;
            Wingspan = (float)spec.Wingspan;
            ModelId = string.IsNullOrEmpty(spec.ModelId) ? null : spec.ModelId;

            // 取航路点 0 的速度；非正则抛异常。
            float speed0 = (float)route[0].Speed;
            // route must have at least one waypoint, since route[0] is read here. Only the first
            // waypoint's speed is used for the whole flight.
            if (speed0 <= 0f) throw new InvalidOperationException($"无人机 {id}: 航路点速度必须 > 0");
            CruiseSpeed = speed0;
            Route = route;

            // 阵形偏移（纵横轴可选）
            float offX = 0f, offY = 0f, offZ = 0f;
            if (mode == FormationMode.Formation)
            {
                // Example: lateralIndex 2 with spacing 10 gives 20. longitudinalIndex 1 with
                // spacing 15 gives -15. With the default axes this yields offZ=20 and offX=-15.
                float lat = lateralIndex * lateralSpacing;
                float lon = -longitudinalIndex * longitudinalSpacing; // 后机偏移
                // 横向轴
                switch (lateralAxis)
                {
                    // Axes follow RoutePlan (0=X, 1=Y, 2=Z); out-of-range values fall back to Z
                    // for the lateral axis and X for the longitudinal axis, so they never throw.
                    case 0: offX += lat; break;
                    case 1: offY += lat; break;
                    default: offZ += lat; break;
                }
                // 纵向轴
                switch (longitudinalAxis)
                {
                    case 1: offY += lon; break;
                    case 2: offZ += lon; break;
                    default: offX += lon; break;
                }
            }
            else if (mode == FormationMode.Swarm)
            {
                // The seed depends only on the two indices, so a given slot gets the same offset
                // on every run. Example: indices (2,1) give seed 102*137=13974. Z is drawn before
                // X, so swapping these lines changes the offsets. Each offset lies in [-1.5, 1.5)
                // times lateralSpacing, and Y stays 0.
                var rng = new Random((lateralIndex + longitudinalIndex * 100) * 137);
                offZ = (float)(rng.NextDouble() - 0.5) * lateralSpacing * 3;
                offX = (float)(rng.NextDouble() - 0.5) * lateralSpacing * 3;
            }

            // 全航路点同步平移（横+纵合力）
            var adjusted = new List<Waypoint>();
            foreach (var wp in route)
                adjusted.Add(new Waypoint
                {
                    PosX = wp.PosX + offX,
                    PosY = wp.PosY + offY,
                    PosZ = wp.PosZ + offZ,
                    Altitude = wp.Altitude,
                    Speed = wp.Speed,
                });

            // Route now holds shifted copies of the waypoints. Altitude is copied unchanged, not
            // offset.
            Route = adjusted;
            if (adjusted.Count > 0)
            {
                PosX = (float)adjusted[0].PosX;
                PosY = (float)adjusted[0].PosY;
                PosZ = (float)adjusted[0].PosZ;
            }

            // ---- 基于弧长的插值：预算每段弧长 + 总弧长 ----
            int segCount = Math.Max(0, adjusted.Count - 1);
            _segLen = new float[segCount];
            _cumArc = new float[segCount];
            float acc = 0f;
            for (int i = 0; i < segCount; i++)
            {
                // Example: waypoints at x=0, 100 and 250 on one line give _segLen [100,150] and
                // _cumArc [100,250].
                float d = Kinematics.Distance3D(
                    (float)adjusted[i].PosX, (float)adjusted[i].PosY, (float)adjusted[i].PosZ,
                    (float)adjusted[i + 1].PosX, (float)adjusted[i + 1].PosY, (float)adjusted[i + 1].PosZ);
                _segLen[i] = d;
                acc += d;
                _cumArc[i] = acc;
            }
            _totalArc = acc;
        }

        public void SavePreviousPosition()
        {
            PrevX = PosX;
            PrevY = PosY;
            PrevZ = PosZ;
        }

        public void Update(float deltaTime)
        {
            // Any status other than Flying freezes the drone.
            if (Status != DroneStatus.Flying) return;
            if (Route.Count == 0) return;
            // A single waypoint, or points that all coincide, gives zero total arc, so the drone
            // counts as arrived immediately.
            if (_totalArc <= 0)
            {
                Status = DroneStatus.ReachedTarget;
                return;
            }

            // Example: 72 km/h is 20 m/s, so a 0.5 s step adds 10 m.
            float speedMs = CruiseSpeed / 3.6f; // km/h → m/s
            _traveledArc += speedMs * deltaTime;

            // Arrival snaps the drone exactly onto the last shifted waypoint.
            if (_traveledArc >= _totalArc)
            {
                var lastWp = Route[Route.Count - 1];
                PosX = (float)lastWp.PosX;
                PosY = (float)lastWp.PosY;
                PosZ = (float)lastWp.PosZ;
                Status = DroneStatus.ReachedTarget;
                return;
            }

            // 找到当前进度所在的航路段：第一个 _cumArc[i] >= _traveledArc
            int segIndex = 0;
            // Example: with _cumArc [100,250] and 180 m travelled, the loop stops at segment 1.
            // The loop never passes the last segment, which keeps segIndex+1 inside Route.
            while (segIndex < _cumArc.Length - 1 && _traveledArc > _cumArc[segIndex])
                segIndex++;

            float segStart = segIndex > 0 ? _cumArc[segIndex - 1] : 0f;
            float segLen = _segLen[segIndex];
            // Continuing the example, (180-100)/150 gives a localT of about 0.533. Segments
            // shorter than 1e-4 m use t=0 to avoid dividing by near zero.
            float localT = segLen > 1e-4f ? (_traveledArc - segStart) / segLen : 0f;

            var wpA = Route[segIndex];
            var wpB = Route[segIndex + 1];
            PosX = (float)(wpA.PosX + (wpB.PosX - wpA.PosX) * localT);
            PosY = (float)(wpA.PosY + (wpB.PosY - wpA.PosY) * localT);
            PosZ = (float)(wpA.PosZ + (wpB.PosZ - wpA.PosZ) * localT);
        }

        public void ApplyDamage(float damage)
        {
            // Damage only counts while the drone is Flying, so a destroyed or arrived drone cannot
            // be destroyed again.
            if (Status != DroneStatus.Flying) return;
            Hp -= damage;
            if (Hp <= 0f)
            {
                Hp = 0f;
                Status = DroneStatus.Destroyed;
            }
        }

        /// <summary>标记为已侵入禁飞区。</summary>
        public void MarkZoneIntruded()
        {
            // Sets the status whatever it was before, which also stops any further Update
            // movement.
            Status = DroneStatus.ZoneIntruded;
        }
    }
}
