/*
 * Runs a tick-based counter-drone engagement. Initialize loads a scenario and its equipment specs,
 * builds the drone, platform, control-zone and sensor entities, and asks the defense planner for a
 * fire schedule when none was set. Each Tick then works through a fixed order: scheduled launches,
 * munition flight, aerosol clouds, drone motion, sensor detection, cloud-drone damage, platform
 * cooldowns and zone intrusion. It ends the run once no drone is still Flying. Launch times in the
 * schedule are offsets from the first detection, so nothing fires before a sensor reports a drone.
 * Each frame's events go to the cumulative list and to a pooled frame result, and snapshots go to
 * the frame store when RecordFrames is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;
using CounterDrone.Core.Services;

namespace CounterDrone.Core.Simulation
{
    public class SimulationEngine
    {
        public SimulationState State { get; private set; }
        public int FrameIndex { get; private set; }
        public float SimulationTime { get; private set; }
        /// <summary>
        /// Read-only views over the live lists, which Tick adds to and removes from; Initialize
        /// clears these lists in place rather than replacing them, so a view taken earlier stays
        /// attached.
        /// </summary>
        public IReadOnlyList<DroneEntity> Drones => _drones;
        public IReadOnlyList<CloudEntity> Clouds => _clouds;
        public IReadOnlyList<PlatformEntity> Platforms => _platforms;
        public IReadOnlyList<MunitionEntity> Munitions => _munitions;
        public IReadOnlyList<DetectionEntity> DetectionEntities => _detectionEntities;
        public IReadOnlyList<SimEvent> Events => _allEvents;
        /// <summary>
        /// Multiplies every deltaTime passed to Tick: 2 doubles the simulated time per call, and 0
        /// freezes motion while frame numbers still advance.
        /// </summary>
        public float TimeScale { get; set; } = 1f;

        /// <summary>
        /// When true, Initialize starts a recording in the frame store and each Tick stores and
        /// returns entity snapshots; when false the frame result carries null snapshots.
        /// </summary>
        public bool RecordFrames { get; set; } = true;

        private readonly IScenarioService _scenarioService;
        private readonly FrameDataStore _frameStore;
        private readonly IDamageModel _damageModel;
        private readonly IPathProvider _paths;

        /// <summary>
        /// Consulted only by Initialize, and only when no fire schedule was set beforehand.
        /// </summary>
        private readonly IDefensePlanner _planner;

        private List<DroneEntity> _drones = new();
        private List<PlatformEntity> _platforms = new();
        private List<DetectionEntity> _detectionEntities = new();
        private List<MunitionEntity> _munitions = new();
        private List<CloudEntity> _clouds = new();
        private List<ControlZoneEntity> _zones = new();

        private CombatScene _scene = new();
        private AmmunitionSpec _ammoSpec = new();
        private Dictionary<string, DroneSpec> _droneSpecs = new();
        private Dictionary<string, LaunchPlatformSpec> _launchPlatformSpecs = new();
        private Dictionary<string, SensorSpec> _sensorSpecs = new();
        private int _tickRate = 20;
        private float _tickInterval;
        /// <summary>
        /// Dispersal height from the scenario's cloud settings, handed unchanged to every munition
        /// at launch.
        /// </summary>
        private float _disperseHeight;
        /// <summary>
        /// Shared id counter for drones, platforms, munitions and clouds. Initialize resets it
        /// after creating drones and again after creating platforms, so platform ids, and later
        /// munition and cloud ids, restart from 1.
        /// </summary>
        private int _entityCounter;

        /// <summary>
        /// Fire events kept sorted by FireTime; _nextFireIndex points at the first one not yet
        /// consumed, so Tick never rescans earlier entries.
        /// </summary>
        private readonly List<FireEvent> _fireSchedule = new();
        private int _nextFireIndex;
        /// <summary>
        /// Set on the first tick in which any sensor reports a drone; _detectionTime keeps that
        /// tick's simulation time and is the zero point for all FireTime offsets.
        /// </summary>
        private bool _anyThreatDetected;
        private float _detectionTime;

        /// <summary>
        /// Every event since Initialize, including a PlanningFailed event added during Initialize
        /// itself.
        /// </summary>
        private readonly List<SimEvent> _allEvents = new();
        private string _scenarioId = string.Empty;

        // Reusable work lists (avoid per-tick allocation)
        private readonly List<EntitySnapshot> _snapshotPool = new();
        private readonly List<SimEvent> _frameEventPool = new();
        /// <summary>
        /// One result object is returned by every Tick call and overwritten by the next. Its
        /// NewEvents is _frameEventPool, which the next running Tick clears, so callers must copy
        /// anything they keep.
        /// </summary>
        private readonly SimulationFrameResult _frameResultPool = new();
        private readonly List<int> _removalIndices = new();
        private readonly List<DroneEntity> _flyingDrones = new();

        /// <summary>
        /// These are raised synchronously inside Tick at the moment each change happens, before the
        /// frame's events are appended to the cumulative list.
        /// </summary>
        public event Action<MunitionEntity>? OnMunitionLaunched;
        public event Action<CloudEntity>? OnCloudGenerated;
        public event Action<DroneEntity>? OnDroneDestroyed;
        public event Action<DroneEntity>? OnDroneReachedTarget;
        public event Action<DroneEntity, ControlZoneEntity>? OnZoneIntruded;
        public event Action<DroneEntity, DetectionEntity>? OnTargetDetected;
        public event Action? OnSimulationEnded;

        public SimulationEngine(
            IScenarioService scenarioService,
            FrameDataStore frameStore,
            IDamageModel damageModel,
            IPathProvider paths,
            IDefensePlanner planner)
        {
            _scenarioService = scenarioService;
            _frameStore = frameStore;
            _damageModel = damageModel;
            _paths = paths;
            _planner = planner;
        }

        /// <summary>
        /// Stores a copy sorted by FireTime (a stable sort, so equal times keep their given order)
        /// and rewinds to the first entry. Set before Initialize, this schedule is kept and
        /// auto-planning is skipped.
        /// </summary>
        public void SetFireSchedule(List<FireEvent> schedule)
        {
            _fireSchedule.Clear();
            _fireSchedule.AddRange(schedule.OrderBy(f => f.FireTime));
            _nextFireIndex = 0;
        }

        /// <summary>
        /// Must run before Tick. It throws InvalidOperationException when the scenario service
        /// returns null and finishes with State set to Running.
        /// </summary>
        public void Initialize(string scenarioId)
        {
            _scenarioId = scenarioId;

            var config = _scenarioService.GetScenarioDetail(scenarioId)
                ?? throw new InvalidOperationException("scenario not found");

            _scene = config.Scene;
            _disperseHeight = (float)config.Cloud.DisperseHeight;
            _tickRate = config.Info.TickRate;
            _tickInterval = 1f / _tickRate;

            // The spec tables are read once per Initialize into dictionaries keyed by Id;
            // ToDictionary throws if two rows share an Id.
            using (var conn = new SQLite.SQLiteConnection(_paths.GetMainDbPath()))
            {
                // Takes the first ammunition row whose aerosol type matches the scenario's cloud
                // setting, or null when none does.
                _ammoSpec = conn.Table<AmmunitionSpec>()
                    .FirstOrDefault(a => a.AerosolType == config.Cloud.AerosolType)!;

                _droneSpecs = conn.Table<DroneSpec>()
                    .ToDictionary(d => d.Id);

                _launchPlatformSpecs = conn.Table<LaunchPlatformSpec>()
                    .ToDictionary(f => f.Id);

                _sensorSpecs = conn.Table<SensorSpec>()
                    .ToDictionary(s => s.Id);
            }

            // With no matching database row, the default data set must contain one, since First
            // throws otherwise.
            if (_ammoSpec == null || _ammoSpec.Id == null)
            {
                // Fallback: lookup from defaults if not found in DB
                _ammoSpec = DefaultData.Load(_paths)
                    .Ammunition.First(a => a.AerosolType == config.Cloud.AerosolType);
            }

            // Initialize drones from routes
            _drones.Clear();
            foreach (var droneSpec in config.Drones)
            {
                // A drone group is skipped when its spec id is unknown, its wave has no route, or
                // its wave has no waypoints.
                if (!_droneSpecs.TryGetValue(droneSpec.DroneSpecId, out var spec)) continue;
                var route = config.Routes.FirstOrDefault(r => r.WaveId == droneSpec.WaveId);
                var waypoints = config.WaypointGroups.GetValueOrDefault(droneSpec.WaveId) ?? new List<Waypoint>();
                if (route == null || waypoints.Count == 0) continue;

                var formation = (FormationMode)route.FormationMode;
                float latSpacing = (float)route.LateralSpacing;
                float longSpacing = (float)route.LongitudinalSpacing;
                // Without a LateralCount the whole group forms a single lateral row.
                int latCount = route.LateralCount ?? droneSpec.Quantity;

                for (int i = 0; i < droneSpec.Quantity; i++)
                {
                    // Drones fill a row of latCount before starting the next. With Quantity 7 and
                    // latCount 3, i = 4 gives latIdx 1 and longIdx 1, and i = 6 gives latIdx 0 and
                    // longIdx 2.
                    int latIdx = i % latCount;
                    int longIdx = i / latCount;
                    _drones.Add(new DroneEntity(
                        $"drone_{++_entityCounter}",
                        droneSpec.WaveId,
                        spec,
                        waypoints,
                        latIdx,
                        latSpacing,
                        longIdx,
                        longSpacing,
                        formation,
                        route.LateralAxis,
                        route.LongitudinalAxis));
                }
            }

            _entityCounter = 0;

            // Initialize positional platform entities
            _platforms.Clear();
            foreach (var unit in config.Units)
            {
                // Units with the Detection role, and units whose launch platform spec is unknown,
                // produce no platform entities.
                if (unit.EquipmentRole == (int)EquipmentRole.Detection) continue;
                if (!_launchPlatformSpecs.TryGetValue(unit.LaunchPlatformSpecId, out var lpSpec)) continue;

                // One entity is made per channel of each gun of each instance, flattened in that
                // order. Quantity 2 with GunCount 3 and ChannelsPerGun 4 gives 24 entries, and
                // FireEvent.PlatformIndex indexes this flattened list. A Quantity of 0 adds none.
                for (int instance = 0; instance < unit.Quantity; instance++)
                {
                    int gunCount = lpSpec.GunCount;
                    int gunChannels = lpSpec.ChannelsPerGun;

                    for (int gun = 0; gun < gunCount; gun++)
                    {
                        for (int ch = 0; ch < gunChannels; ch++)
                        {
                            _platforms.Add(new PlatformEntity(
                                $"plat_{++_entityCounter}", lpSpec, unit));
                        }
                    }
                }
            }

            // Initialize control zones
            _zones.Clear();
            foreach (var z in config.ControlZones)
            {
                _zones.Add(new ControlZoneEntity(z.Id, z.Name, z.VerticesJson,
                    (float)z.MinAltitude, (float)z.MaxAltitude));
            }

            // Initialize detection entities
            _detectionEntities.Clear();
            // Sensors are numbered det_1 onward by their own counter, in the order
            // BuildDetectionSources returns them.
            var allSources = BuildDetectionSources(config, _sensorSpecs);
            int sensorIndex = 0;
            foreach (var source in allSources)
            {
                _detectionEntities.Add(new DetectionEntity(
                    $"det_{++sensorIndex}", source, source.ModelId));
            }

            _munitions.Clear();
            _clouds.Clear();
            // The event list is cleared before planning so that a PlanningFailed event added below
            // survives into the run.
            _allEvents.Clear();
            FrameIndex = 0;
            SimulationTime = 0f;
            _entityCounter = 0;
            _nextFireIndex = 0;

            // Auto-plan fire schedule if caller didn't provide one
            if (_fireSchedule.Count == 0)
            {
                var fireUnits = BuildFireUnits(config, _launchPlatformSpecs);
                var waves = BuildDroneWaves(config, _droneSpecs);
                if (fireUnits.Count > 0 && waves.Count > 0)
                {
                    // A second, separate source list is built for the planner, so it does not
                    // share objects with the detection entities.
                    var sensors = BuildDetectionSources(config, _sensorSpecs);
                    var result = _planner.Plan(fireUnits, waves, _scene, sensors);
                    SetFireSchedule(result.Best.MergedSchedule);
                    // An empty plan is recorded as a PlanningFailed event at time 0 that carries
                    // the planner's summary.
                    if (_fireSchedule.Count == 0)
                    {
                        _allEvents.Add(new SimEvent
                        {
                            Type = SimEventType.PlanningFailed,
                            OccurredAt = 0f,
                            Description = result.Best.Summary,
                        });
                    }
                }
            }

            if (RecordFrames)
                _frameStore.BeginRecording(_scenarioId);

            _anyThreatDetected = false;
            State = SimulationState.Running;
        }

        /// <summary>
        /// Advances the run by deltaTime × TimeScale and returns the pooled frame result. Outside
        /// Running it changes nothing and reports the current state with null snapshots and events.
        /// </summary>
        public SimulationFrameResult Tick(float deltaTime)
        {
            if (State != SimulationState.Running)
            {
                _frameResultPool.State = State;
                _frameResultPool.FrameIndex = FrameIndex;
                _frameResultPool.SimulationTime = SimulationTime;
                _frameResultPool.EntitySnapshots = null;
                _frameResultPool.NewEvents = null;
                return _frameResultPool;
            }

            float dt = deltaTime * TimeScale;
            SimulationTime += dt;
            FrameIndex++;
            _frameEventPool.Clear();
            var frameEvents = _frameEventPool;

            // 1. Fire scheduled munitions (only after threat detected)
            if (_anyThreatDetected)
            {
                while (_nextFireIndex < _fireSchedule.Count)
                {
                    var fe = _fireSchedule[_nextFireIndex];
                    // FireTime counts from first detection. With detection at 12.4 s and FireTime
                    // 3.0, the event fires on the first tick whose SimulationTime reaches 15.4 s,
                    // and the munition is stamped 15.4 even if the tick ends later.
                    float launchTime = fe.FireTime + _detectionTime;
                    if (launchTime > SimulationTime) break;
                    // The event is consumed before the platform checks. One whose index is past
                    // the platform list, or whose platform is not Ready, is dropped without firing
                    // and is not retried.
                    _nextFireIndex++;

                    var platform = _platforms.Count > fe.PlatformIndex ? _platforms[fe.PlatformIndex] : null;
                    if (platform != null)
                    {
                        // Air-based and other platforms launch the same way, with Release called
                        // before the munition is built; the two branches differ only in the
                        // platform type passed and the event text.
                        if (platform.PlatformType == PlatformType.AirBased && platform.Ready)
                        {
                            platform.Release();
                            var mun = new MunitionEntity(
                                id: $"mun_{++_entityCounter}",
                                platformType: PlatformType.AirBased,
                                aerosolType: platform.AerosolType.GetValueOrDefault(),
                                originX: platform.PosX, originY: platform.PosY, originZ: platform.PosZ,
                                targetX: fe.TargetX, targetY: fe.TargetY, targetZ: fe.TargetZ,
                                muzzleVelocity: fe.MuzzleVelocity,
                                disperseHeight: _disperseHeight,
                                launchTime: launchTime,
                                launchAngle: fe.LaunchAngle,
                                flightDuration: fe.FlightDuration);
                            _munitions.Add(mun);
                            OnMunitionLaunched?.Invoke(mun);
                            frameEvents.Add(new SimEvent
                            {
                                Type = SimEventType.MunitionLaunched,
                                OccurredAt = launchTime,
                                SourceId = platform.Id,
                                Description = $"空基发射 {mun.Id} @({platform.PosX:F0},{platform.PosY:F0},{platform.PosZ:F0})→({fe.TargetX:F0},{fe.TargetY:F0},{fe.TargetZ:F0})"
                            });
                        }
                        else if (platform.Ready)
                        {
                            platform.Release();
                            // A platform with no type set launches as ground-based.
                            var mun = new MunitionEntity(
                                id: $"mun_{++_entityCounter}",
                                platformType: platform.PlatformType ?? PlatformType.GroundBased,
                                aerosolType: platform.AerosolType.GetValueOrDefault(),
                                originX: platform.PosX, originY: platform.PosY, originZ: platform.PosZ,
                                targetX: fe.TargetX, targetY: fe.TargetY, targetZ: fe.TargetZ,
                                muzzleVelocity: fe.MuzzleVelocity,
                                disperseHeight: _disperseHeight,
                                launchTime: launchTime,
                                launchAngle: fe.LaunchAngle,
                                flightDuration: fe.FlightDuration);
                            _munitions.Add(mun);
                            OnMunitionLaunched?.Invoke(mun);
                            frameEvents.Add(new SimEvent
                            {
                                Type = SimEventType.MunitionLaunched,
                                OccurredAt = launchTime,
                                SourceId = platform.Id,
                                Description = $"计划发射 {mun.Id} @({platform.PosX:F0},{platform.PosY:F0},{platform.PosZ:F0})→({fe.TargetX:F0},{fe.TargetY:F0},{fe.TargetZ:F0})"
                            });
                        }
                    }
                }
            }

            // 2. Update munitions
            _removalIndices.Clear();
            // Each munition moves by dt. On arrival it is replaced by a cloud whose dispersion
            // model is newly created from the factory and seeded with the ammunition spec, scene,
            // arrival point and arrival time.
            for (int i = 0; i < _munitions.Count; i++)
            {
                var mun = _munitions[i];
                mun.Update(dt);
                if (mun.HasArrived)
                {
                    var cloudModel = AlgorithmFactory.Create<ICloudDispersionModel>();
                    cloudModel.Initialize(_ammoSpec, _scene, new Vector3(mun.PosX, mun.PosY, mun.PosZ), mun.ArrivalTime);
                    var cloud = new CloudEntity($"cloud_{++_entityCounter}", mun.AerosolType, cloudModel, mun.ArrivalTime);
                    _clouds.Add(cloud);
                    OnCloudGenerated?.Invoke(cloud);
                    frameEvents.Add(new SimEvent
                    {
                        Type = SimEventType.CloudGenerated,
                        OccurredAt = mun.ArrivalTime,
                        Description = $"云团生成 @({mun.PosX:F0},{mun.PosY:F0},{mun.PosZ:F0})"
                    });
                    _removalIndices.Add(i);
                }
            }
            // Remove arrived munitions
            for (int i = _removalIndices.Count - 1; i >= 0; i--)
            {
                _munitions.RemoveAt(_removalIndices[i]);
            }

            // 3. Update clouds
            _removalIndices.Clear();
            for (int i = 0; i < _clouds.Count; i++)
            {
                var cloud = _clouds[i];
                // Clouds evolve under the scene wind and are removed once they report dissipation.
                cloud.Tick(dt, (float)_scene.WindSpeed, (WindDirection)_scene.WindDirection);
                if (cloud.IsDissipated) _removalIndices.Add(i);
            }
            for (int i = _removalIndices.Count - 1; i >= 0; i--) _clouds.RemoveAt(_removalIndices[i]);

            // 4. Collect flying drones (status == Flying)
            _flyingDrones.Clear();
            // The flying set is taken before drones move, so a drone that reaches its target this
            // tick still goes through detection, cloud damage and zone checks below.
            for (int i = 0; i < _drones.Count; i++)
            {
                if (_drones[i].Status == DroneStatus.Flying)
                    _flyingDrones.Add(_drones[i]);
            }

            // 5. Save previous positions + Update drones
            for (int i = 0; i < _flyingDrones.Count; i++)
                _flyingDrones[i].SavePreviousPosition();
            // All previous positions are saved before any drone moves; the collision sweep and the
            // snapshot velocities both read them.
            for (int i = 0; i < _flyingDrones.Count; i++)
            {
                _flyingDrones[i].Update(dt);
                if (_flyingDrones[i].Status == DroneStatus.ReachedTarget)
                {
                    OnDroneReachedTarget?.Invoke(_flyingDrones[i]);
                    frameEvents.Add(new SimEvent
                    {
                        Type = SimEventType.DroneReachedTarget,
                        OccurredAt = SimulationTime,
                        SourceId = _flyingDrones[i].Id,
                        Description = "到达攻击目标"
                    });
                }
            }

            // Update detection entity states and emit detection events
            if (_detectionEntities.Count > 0)
            {
                float visibility = (float)_scene.Visibility;
                // Every sensor's state is updated for each flying drone, even after another sensor
                // has reported it. Among the sensors that return true, the one with the lowest
                // Accuracy value is credited.
                for (int i = 0; i < _flyingDrones.Count; i++)
                {
                    var drone = _flyingDrones[i];
                    DetectionEntity? detectedBy = null;
                    float bestAccuracy = float.MaxValue;

                    for (int j = 0; j < _detectionEntities.Count; j++)
                    {
                        var det = _detectionEntities[j];
                        bool inRange = det.IsInRange(drone.PosX, drone.PosY, drone.PosZ, visibility, out _);
                        // Only an explicit true counts as a detection here.
                        if (det.UpdateState(drone.Id, inRange) == true)
                        {
                            if (detectedBy == null || det.Source.Accuracy < bestAccuracy)
                            {
                                detectedBy = det;
                                bestAccuracy = det.Source.Accuracy;
                            }
                        }
                    }

                    // A TargetDetected event is raised on every tick that some sensor reports true
                    // for this drone; the first such report also starts the fire-schedule clock.
                    if (detectedBy != null)
                    {
                        if (!_anyThreatDetected)
                        {
                            _anyThreatDetected = true;
                            _detectionTime = SimulationTime;
                        }

                        OnTargetDetected?.Invoke(drone, detectedBy);
                        frameEvents.Add(new SimEvent
                        {
                            Type = SimEventType.TargetDetected,
                            OccurredAt = SimulationTime,
                            SourceId = detectedBy.Id,
                            TargetId = drone.Id,
                            Description = $"探测设备 {detectedBy.Id} 发现 drone {drone.Id} @({drone.PosX:F0},{drone.PosY:F0},{drone.PosZ:F0})"
                        });
                    }
                }
            }

            // 6. Check cloud-drone collisions (frame-by-frame segment sweep)
            var (wx, wy, wz) = Kinematics.WindToVector(
                (WindDirection)_scene.WindDirection, (float)_scene.WindSpeed);
            // Wind displacement of a cloud during this tick, used to recover where each cloud's
            // center was at the start of the tick.
            float wdx = wx * dt;
            float wdy = wy * dt;
            float wdz = wz * dt;

            // Clouds whose core density is below the ammunition's effective concentration cause no
            // damage and are skipped.
            float minDensity = (float)_ammoSpec.EffectiveConcentration;
            for (int i = 0; i < _flyingDrones.Count; i++)
            {
                var drone = _flyingDrones[i];
                for (int j = 0; j < _clouds.Count; j++)
                {
                    var cloud = _clouds[j];
                    if (cloud.Dispersion.CoreDensity < minDensity) continue;

                    float er = cloud.Dispersion.EffectiveRadius;
                    float cx = cloud.Dispersion.Center.X;
                    float cy = cloud.Dispersion.Center.Y;
                    float cz = cloud.Dispersion.Center.Z;

                    // Early rejection
                    float dx = drone.PosX - cx;
                    float dy = drone.PosY - cy;
                    float dz = drone.PosZ - cz;
                    // Drones farther than twice the effective radius from the center skip the
                    // segment test; comparing squared distances avoids a square root.
                    if (dx * dx + dy * dy + dz * dz > er * er * 4f) continue;

                    // Effective drone trajectory in cloud-relative coordinates
                    float pathLen = DamageAssessment.PathInSphere(
                        drone.PrevX - (cx - wdx),
                        drone.PrevY - (cy - wdy),
                        drone.PrevZ - (cz - wdz),
                        drone.PosX - cx,
                        drone.PosY - cy,
                        drone.PosZ - cz,
                        0f, 0f, 0f, er);

                    if (pathLen <= 0f) continue;

                    // Dividing by 3.6 converts km/h to m/s: a CruiseSpeed of 36 and a pathLen of 5
                    // add 0.5 s of exposure.
                    float droneSpeed = drone.CruiseSpeed / 3.6f;
                    float exposureIncrement = pathLen / droneSpeed;
                    drone.ExposureTime += exposureIncrement;

                    // The damage model receives both the accumulated exposure and this tick's
                    // increment.
                    float damage = _damageModel.CalculateDamage(
                        drone.DroneType, drone.PowerType,
                        cloud.AerosolType, cloud.Dispersion.CoreDensity, drone.ExposureTime, exposureIncrement);
                    drone.ApplyDamage(damage);

                    if (drone.Status == DroneStatus.Destroyed)
                    {
                        OnDroneDestroyed?.Invoke(drone);
                        frameEvents.Add(new SimEvent
                        {
                            Type = SimEventType.DroneDestroyed,
                            OccurredAt = SimulationTime,
                            TargetId = drone.Id,
                            Description = $"无人机 {drone.Id} 被摧毁 @({drone.PosX:F0},{drone.PosY:F0},{drone.PosZ:F0})"
                        });
                        // Once a drone is destroyed, it is not tested against the remaining
                        // clouds.
                        break;
                    }
                }
            }

            // 7. Update platform cooldowns
            for (int i = 0; i < _platforms.Count; i++)
                _platforms[i].Update(dt);

            // 8. Check control zone intrusion
            for (int i = 0; i < _flyingDrones.Count; i++)
            {
                var drone = _flyingDrones[i];
                for (int j = 0; j < _zones.Count; j++)
                {
                    if (_zones[j].ContainsPoint(drone.PosX, drone.PosY, drone.PosZ))
                    {
                        drone.MarkZoneIntruded();
                        OnZoneIntruded?.Invoke(drone, _zones[j]);
                        frameEvents.Add(new SimEvent
                        {
                            Type = SimEventType.ZoneIntruded,
                            OccurredAt = SimulationTime,
                            SourceId = drone.Id,
                            TargetId = _zones[j].Id,
                            Description = $"侵入 {_zones[j].Name}"
                        });
                    }
                }
            }

            // 9. Check simulation end conditions
            bool allDronesEnded = true;
            // The run completes when no drone is Flying; with an empty drone list this happens on
            // the first tick.
            for (int i = 0; i < _drones.Count; i++)
            {
                if (_drones[i].Status == DroneStatus.Flying)
                {
                    allDronesEnded = false;
                    break;
                }
            }

            if (allDronesEnded)
            {
                State = SimulationState.Completed;
                OnSimulationEnded?.Invoke();
                frameEvents.Add(new SimEvent
                {
                    Type = SimEventType.SimulationEnd,
                    OccurredAt = SimulationTime
                });
            }

            // 10. Record frame
            _allEvents.AddRange(frameEvents);

            if (RecordFrames)
            {
                // Snapshots are written to the store and also handed back in the result; the list
                // is the reused pool and is refilled on the next frame.
                var snapshots = CollectSnapshots();
                _frameStore.RecordFrame(FrameIndex, SimulationTime, snapshots);
                _frameResultPool.EntitySnapshots = snapshots;
            }
            else
            {
                _frameResultPool.EntitySnapshots = null;
            }

            _frameResultPool.NewEvents = frameEvents;
            _frameResultPool.State = State;
            _frameResultPool.FrameIndex = FrameIndex;
            _frameResultPool.SimulationTime = SimulationTime;
            return _frameResultPool;
        }

        /// <summary>
        /// Pause acts only from Running and Resume only from Paused; every other state is left
        /// unchanged.
        /// </summary>
        public void Pause()
        {
            if (State == SimulationState.Running)
                State = SimulationState.Paused;
        }

        public void Resume()
        {
            if (State == SimulationState.Paused)
                State = SimulationState.Running;
        }

        public void Stop()
        {
            // Stop sets Stopped from any state and flushes the frame store. Tick does nothing
            // afterwards until Initialize runs again.
            State = SimulationState.Stopped;
            _frameStore.Flush();
        }

        // ========== Planner-input builders ==========

        /// <summary>Build FireUnit list from the fired units in the scenario.</summary>
        private List<FireUnit> BuildFireUnits(
            ScenarioConfig config,
            Dictionary<string, LaunchPlatformSpec> specs)
        {
            // Produces one FireUnit per instance of each launch-platform unit, with at least one
            // even when Quantity is 0 or negative. Instance i is offset 50 × i along X, and ids
            // count from fu0 across all units.
            var list = new List<FireUnit>();
            var firedUnits = config.Units.Where(e => e.EquipmentRole == (int)EquipmentRole.LaunchPlatform);
            foreach (var unit in firedUnits)
            {
                if (!specs.TryGetValue(unit.LaunchPlatformSpecId, out var lp)) continue;
                int qty = Math.Max(1, unit.Quantity);
                for (int i = 0; i < qty; i++)
                {
                    list.Add(new FireUnit
                    {
                        Id = $"fu{list.Count}",
                        Type = (PlatformType)lp.PlatformType,
                        Position = new Vector3(
                            (float)unit.PositionX + i * 50,
                            (float)unit.PositionY,
                            (float)unit.PositionZ),
                        GunCount = lp.GunCount,
                        ChannelsPerGun = lp.ChannelsPerGun,
                        ChannelInterval = (float)lp.ChannelInterval,
                        TotalMunitions = unit.MunitionCount ?? lp.GunCount * lp.ChannelsPerGun,
                        CruiseSpeed = (float)lp.CruiseSpeed,
                        ReleaseAltitude = (float)lp.ReleaseAltitude,
                        AmmoTypes = new List<AerosolType>
                        {
                            (AerosolType)unit.AerosolType.GetValueOrDefault(),
                        },
                        MuzzleVelocity = (float)lp.MuzzleVelocity,
                        Cooldown = (float)lp.Cooldown,
                    });
                }
            }
            return list;
        }

        /// <summary>Build DetectionSource list from detection units in the scenario.</summary>
        private static List<DetectionSource> BuildDetectionSources(
            ScenarioConfig config,
            Dictionary<string, SensorSpec> sensorSpecs)
        {
            // Skips units that have no known sensor spec or whose radar, EO and IR ranges are all
            // zero or less. Copies are made per instance (at least one) and offset 50 × i along X,
            // as in BuildFireUnits.
            var list = new List<DetectionSource>();
            foreach (var unit in config.Units)
            {
                if (string.IsNullOrEmpty(unit.SensorSpecId)) continue;
                if (!sensorSpecs.TryGetValue(unit.SensorSpecId, out var s)) continue;
                if (s.RadarRange <= 0 && s.EORange <= 0 && s.IRRange <= 0) continue;

                int qty = Math.Max(1, unit.Quantity);
                for (int i = 0; i < qty; i++)
                {
                    list.Add(new DetectionSource
                    {
                        Position = new Vector3(
                            (float)unit.PositionX + i * 50,
                            (float)unit.PositionY,
                            (float)unit.PositionZ),
                        RadarRange = (float)s.RadarRange,
                        EORange = (float)s.EORange,
                        IRRange = (float)s.IRRange,
                        Accuracy = (float)s.Accuracy,
                        MinElevation = (float)(s.MinElevation ?? float.MaxValue),
                        MaxElevation = (float)(s.MaxElevation ?? float.MaxValue),
                        MinDetectAlt = (float)(s.MinDetectAlt ?? float.MaxValue),
                        MaxDetectAlt = (float)(s.MaxDetectAlt ?? float.MaxValue),
                        ModelId = string.IsNullOrEmpty(s.ModelId) ? null : s.ModelId,
                    });
                }
            }
            return list;
        }

        /// <summary>Build DroneWave list from drone groups + their matching routes/waypoints.</summary>
        private static List<DroneWave> BuildDroneWaves(
            ScenarioConfig config,
            Dictionary<string, DroneSpec> specs)
        {
            // Unlike drone creation in Initialize, a group with a known spec is kept even without
            // a route or waypoints; a missing route becomes an empty RoutePlan.
            var waves = new List<DroneWave>();
            foreach (var target in config.Drones)
            {
                if (!specs.TryGetValue(target.DroneSpecId, out var spec)) continue;
                var route = config.Routes.FirstOrDefault(r => r.WaveId == target.WaveId);
                var waypoints = config.WaypointGroups.GetValueOrDefault(target.WaveId)
                                ?? new List<Waypoint>();
                waves.Add(new DroneWave
                {
                    WaveId = target.WaveId,
                    Profile = spec,
                    Quantity = target.Quantity,
                    Route = route ?? new RoutePlan(),
                    Waypoints = waypoints,
                });
            }
            return waves;
        }

        // Reusable snapshot list — clear and refill each frame to avoid allocation
        private List<EntitySnapshot> CollectSnapshots()
        {
            // Fills the pool in the order drones, munitions, platforms, sensors, clouds. Drone
            // velocity is the displacement since the saved previous position, per tick and not
            // divided by time. A drone that stopped flying keeps the delta from its last flying
            // tick.
            _snapshotPool.Clear();

            for (int i = 0; i < _drones.Count; i++)
            {
                var d = _drones[i];
                // Velocity is approximate from position delta
                float vx = d.PosX - d.PrevX;
                float vy = d.PosY - d.PrevY;
                float vz = d.PosZ - d.PrevZ;
                _snapshotPool.Add(new EntitySnapshot
                {
                    EntityId = d.Id,
                    EntityType = EntityType.Drone,
                    PosX = d.PosX, PosY = d.PosY, PosZ = d.PosZ,
                    VelX = vx, VelY = vy, VelZ = vz,
                    DamageStage = (int)_damageModel.GetDamageStage(1f - d.Hp),
                    Hp = d.Hp,
                    ModelId = d.ModelId,
                });
            }

            for (int i = 0; i < _munitions.Count; i++)
            {
                var m = _munitions[i];
                var (vx, vy, vz) = m.Velocity;
                _snapshotPool.Add(new EntitySnapshot
                {
                    EntityId = m.Id,
                    EntityType = EntityType.Munition,
                    PosX = m.PosX, PosY = m.PosY, PosZ = m.PosZ,
                    VelX = vx, VelY = vy, VelZ = vz,
                });
            }

            for (int i = 0; i < _platforms.Count; i++)
            {
                var p = _platforms[i];
                var (vx, vy, vz) = p.CurrentVelocity;
                _snapshotPool.Add(new EntitySnapshot
                {
                    EntityId = p.Id,
                    EntityType = EntityType.Platform,
                    PosX = p.PosX, PosY = p.PosY, PosZ = p.PosZ,
                    VelX = vx, VelY = vy, VelZ = vz,
                    PlatformStateStr = p.State.ToString(),
                    ModelId = p.ModelId,
                });
            }

            for (int i = 0; i < _detectionEntities.Count; i++)
            {
                var de = _detectionEntities[i];
                _snapshotPool.Add(new EntitySnapshot
                {
                    EntityId = de.Id,
                    EntityType = EntityType.DetectionEquip,
                    PosX = de.PosX, PosY = de.PosY, PosZ = de.PosZ,
                    ModelId = de.ModelId,
                });
            }

            for (int i = 0; i < _clouds.Count; i++)
            {
                var c = _clouds[i];
                _snapshotPool.Add(new EntitySnapshot
                {
                    EntityId = c.Id,
                    EntityType = EntityType.Cloud,
                    PosX = c.PosX, PosY = c.PosY, PosZ = c.PosZ,
                    CloudRadius = c.Radius,
                    CloudOpacity = c.Dispersion.Particles.Opacity,
                    CloudPhase = c.Phase,
                    CloudElapsed = c.Elapsed,
                });
            }

            return _snapshotPool;
        }
    }
}
