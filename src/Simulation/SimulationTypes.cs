/*
 * Declares run, platform and drone state enums plus an internal per-frame record that pairs a
 * frame index and timestamp with an entity snapshot.
 */
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;
using CounterDrone.Core.Services;

namespace CounterDrone.Core.Simulation
{
    public enum SimulationState
    {
        Idle,
        Running,
        Paused,
        Stopped,
        Completed
    }

    public enum PlatformState
    {
        Idle,
        FlyingToTarget,
        ReadyToRelease
    }

    public enum DroneStatus
    {
        Flying,
        Destroyed,
        ReachedTarget,
        ZoneIntruded
    }

    /// <summary>每帧数据记录（内部用，不暴露）。</summary>
    internal struct FrameRecord
    {
        public int FrameIndex;
        public float Timestamp;
        public EntitySnapshot Snapshot;
    }
}
