/*
 * Declares a three-float position struct and the contract for a cloud model. Initialize receives
 * the ammunition, scene, release point and release time. Tick advances the model by a time step
 * under the given wind, and the getters report the resulting center, size, density, phase and
 * elapsed time.
 */
using System.Numerics;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms
{
    /// <summary>
    /// Inside this namespace this struct takes precedence over System.Numerics.Vector3, so Vector3
    /// here refers to these three public float fields.
    /// </summary>
    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public interface ICloudDispersionModel
    {
        void Initialize(AmmunitionSpec ammo, CombatScene env, Vector3 releasePos, float releaseTime);
        void Tick(float deltaTime, float windSpeed, WindDirection windDir);
        Vector3 Center { get; }
        float Radius { get; }
        float CoreDensity { get; }
        float EffectiveRadius { get; }
        ParticleParams Particles { get; }
        bool IsDissipated { get; }
        int Phase { get; }
        float Elapsed { get; }
    }
}
