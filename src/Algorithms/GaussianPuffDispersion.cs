/*
 * Models an aerosol cloud released at a point as it grows, drifts with the wind and fades.
 * Initialize must run first: it sets the burst radius from the charge mass, the density from the
 * munition's core density, and the wind from the scene. Each Tick then advances time. For the
 * first 30 s the cloud swells by turbulent expansion; after that its density and radius follow a
 * Gaussian puff carried downwind. The center moves with the current wind in every phase. The same
 * tick derives the particle opacity and size, and it marks the cloud dissipated once the cloud
 * exceeds its maximum duration or radius.
 */
using CounterDrone.Core.Models;
using System;

namespace CounterDrone.Core.Algorithms
{
    public class GaussianPuffDispersion : ICloudDispersionModel
    {
        private AmmunitionSpec _ammo;
        private CombatScene _env;
        private float _elapsed;
        private float _currentRadius;
        private float _currentDensity;
        private Vector3 _center;
        private Vector3 _windVelocity;
        private bool _inPhase3;
        private float _initialRadius;

        public Vector3 Center => _center;
        public float Radius => _currentRadius;
        public float CoreDensity => _currentDensity;
        public float PeakDensity { get; private set; }
        public float EffectiveRadius => _currentRadius;
        public bool IsDissipated { get; private set; }
        /// <summary>
        /// The phase is 1 only while elapsed time is under 0.01 s and 2 up to 30 s. It becomes 3
        /// once Tick sets the flag and stays 3 after that.
        /// </summary>
        public int Phase
        {
            get
            {
                if (_inPhase3) return 3;
                if (_elapsed < 0.01f) return 1;
                return 2;
            }
        }
        public float Elapsed => _elapsed;
        public ParticleParams Particles { get; } = new ParticleParams();

        public void Initialize(AmmunitionSpec ammo, CombatScene env, Vector3 releasePos, float releaseTime)
        {
            _ammo = ammo;
            _env = env;
            _elapsed = 0f;
            _inPhase3 = false;

            float burstMass = (float)ammo.BurstChargeKg;
            if (burstMass <= 0f)
                throw new ArgumentException($"BurstChargeKg 必须 > 0，实际: {burstMass}", nameof(ammo));

            // The burst radius grows with charge mass as 3.3·m^0.32. Example: a 1 kg charge gives
            // 3.3 m, and an 8 kg charge gives about 6.4 m.
            _initialRadius = 3.3f * (float)Math.Pow(burstMass, 0.32);
            _currentRadius = _initialRadius;
            _currentDensity = (float)ammo.CoreDensity;
            PeakDensity = (float)ammo.CoreDensity;
            _center = releasePos;
            IsDissipated = false;

            // 将 WindDirection + WindSpeed 转换为世界坐标系风速向量
            var (wvx, wvy, wvz) = Kinematics.WindToVector((WindDirection)env.WindDirection, (float)env.WindSpeed);
            // This wind holds only until the first Tick, which replaces it with the wind passed in
            // to that call.
            _windVelocity = new Vector3(wvx, wvy, wvz);
        }

        public void Tick(float deltaTime, float windSpeed, WindDirection windDir)
        {
            // Once the cloud has dissipated it is frozen: its time, position and particles stop
            // changing.
            if (IsDissipated) return;

            _elapsed += deltaTime;

            var (nwvx, nwvy, nwvz) = Kinematics.WindToVector(windDir, windSpeed);
            _windVelocity = new Vector3(nwvx, nwvy, nwvz);

            // Phase 3 begins at the first tick whose elapsed time reaches 30 s, and no later tick
            // leaves it.
            if (!_inPhase3 && _elapsed >= 30.0f)
                _inPhase3 = true;

            // Downwind distance is measured from the start of phase 3. With zero wind there is no
            // downwind step: the cloud keeps its last radius until the dissipation check ends it.
            float dx = windSpeed * (_elapsed - 30.0f);
            if (!_inPhase3)
            {
                float k = (float)_ammo.TurbulentExpansionK;
                // The radius grows with the square root of time, and the density is the source
                // strength spread over that sphere's volume. Example: an initial radius of 3.3 m
                // and a K of 2 give a radius of 7.3 m at 4 s.
                _currentRadius = _initialRadius + k * (float)Math.Sqrt(_elapsed);

                float volume = (4f / 3f) * MathF.PI *
                    _currentRadius * _currentRadius * _currentRadius;

                _currentDensity = volume > 0.001f
                    ? (float)_ammo.SourceStrength / volume
                    : 0f;
            }
            else if (dx > 0f)
            {
                var cls = Kinematics.GetStabilityClass((WeatherType)_env.WeatherType, windSpeed);
                // Both spread widths depend on the downwind distance and on the stability class,
                // which comes from the scene's weather and the current wind.
                float sigY = Kinematics.SigmaY(cls, dx);
                float sigZ = Kinematics.SigmaZ(cls, dx);

                _currentDensity = Kinematics.GaussianPeakConcentration(
                    (float)_ammo.SourceStrength, sigY, sigZ);

                float threshold = (float)_ammo.EffectiveConcentration;
                if (_currentDensity > threshold)
                {
                    // For a concentration falling off as exp(-r²/2σ²), this radius is where the
                    // concentration drops to the effective threshold, using the mean of the two
                    // spreads. Example: a peak four times the threshold gives r = σ·√(2 ln 4) ≈
                    // 1.67σ. When the peak is at or below the threshold, the radius keeps its last
                    // value.
                    float avgSigma = (sigY + sigZ) / 2f;
                    _currentRadius = avgSigma *
                        (float)Math.Sqrt(2.0 * Math.Log(_currentDensity / threshold));
                }
            }

            // The wind drift applies in every phase.
            _center.X += _windVelocity.X * deltaTime;
            _center.Y += _windVelocity.Y * deltaTime;
            _center.Z += _windVelocity.Z * deltaTime;

            float coreD = (float)_ammo.CoreDensity;
            // Opacity is the density relative to the core density, so it starts at 1; size is the
            // radius relative to the burst radius. A zero reference yields 0 instead of a division
            // by zero.
            Particles.Opacity = coreD > 0f
                ? _currentDensity / coreD
                : 0f;
            Particles.SizeMultiplier = _initialRadius > 0f
                ? _currentRadius / _initialRadius
                : 0f;

            // Either limit ends the cloud. Its opacity is zeroed so it disappears, while its
            // radius and density keep their last values.
            if (_elapsed >= (float)_ammo.MaxDuration ||
                _currentRadius >= (float)_ammo.MaxRadius)
            {
                IsDissipated = true;
                Particles.Opacity = 0f;
            }
        }
    }
}
