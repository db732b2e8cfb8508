/*
 * Declares trajectory preferences and two planning contracts: one maps fire units, threat waves,
 * scene and sensors to a result, and one splits a wave into lanes for a cloud radius.
 */
using System.Collections.Generic;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms
{
    public enum TrajectoryPreference
    {
        High,
        Low,
        Nearest,
        Farthest,
    }

    public interface IDefensePlanner
    {
        PlannerResult Plan(
            List<FireUnit> fireUnits,
            List<DroneWave> threats,
            CombatScene environment,
            List<DetectionSource> detectionSources);
    }

    public interface ILaneDivider
    {
        (int laneCount, float spacing) Divide(DroneWave wave, float cloudRadius);
    }
}
