/*
 * Plans how fire units engage incoming drone waves by placing overlapping aerosol clouds on each
 * wave's route. Plan first gives every threat a detection arc, an arrival time and a threat index,
 * and checks that the catalogue has each ammunition type the threats need. Threats are then served
 * greedily in descending Priority by Solve, which fills each threat's lanes round by round from
 * candidate units until their munitions run out. For each round, TryGenerateFireEvents finds the
 * aim point, the ballistic solution and the fire time. DeriveCritical then trims every assignment
 * of the best plan to a smaller critical plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms;

public class DefensePlanner : IDefensePlanner
{
    /// <summary>
    /// Ammunition specs, looked up by their integer AerosolType; the constructor rejects an empty
    /// list.
    /// </summary>
    private readonly List<AmmunitionSpec> _ammoCatalog;
    /// <summary>
    /// Supplies the exposure seconds a drone needs inside a cloud; kill probability, round counts
    /// and intercept probability all divide by or multiply with it.
    /// </summary>
    private readonly IDamageModel _damageModel;
    private readonly PlannerConfig _config;
    /// <summary>
    /// Chooses how many parallel lanes a threat is covered with and how far apart they are.
    /// </summary>
    private readonly ILaneDivider _laneDivider;

    public DefensePlanner(List<AmmunitionSpec> ammoCatalog, PlannerConfig config, IDamageModel? damageModel = null, ILaneDivider? laneDivider = null)
    {
        _ammoCatalog = ammoCatalog ?? throw new ArgumentNullException(nameof(ammoCatalog));
        _config = config ?? throw new ArgumentNullException(nameof(config));
        // Optional collaborators fall back to DamageModelRouter and DefaultLaneDivider when not
        // given.
        _damageModel = damageModel ?? new DamageModelRouter();
        _laneDivider = laneDivider ?? new DefaultLaneDivider();
        if (_ammoCatalog.Count == 0)
            throw new ArgumentException("弹药规格目录不能为空");
    }

    /// <summary>
    /// Writes DetectArc, DetectAccuracy, ArrivalTime and ThreatIndex back onto the DroneWave
    /// objects passed in, so callers see those values change.
    /// </summary>
    public PlannerResult Plan(List<FireUnit> fireUnits, List<DroneWave> threats, CombatScene environment, List<DetectionSource>? detectionSources)
    {
        var result = new PlannerResult();
        if (threats.Count == 0) { result.Best.Summary = "无威胁目标"; return result; }
        if (fireUnits.Count == 0) { result.Best.Summary = "无可用火力单元"; result.Best.ThreatsUnengaged = threats.Count; return result; }

        var visibility = (float)environment.Visibility;
        foreach (var threat in threats)
        {
            var (arc, detectAccuracy) = DetectionCalculator.EarliestDetection(threat.Waypoints, detectionSources, visibility);
            threat.DetectArc = arc;
            // float.MaxValue from EarliestDetection means no accuracy was found, and the
            // configured default is used instead.
            threat.DetectAccuracy = detectAccuracy == float.MaxValue ? _config.DefaultDetectionAccuracy : detectAccuracy;
        }

        foreach (var threat in threats)
        {
            threat.ArrivalTime = threat.GetArrivalTime();
            threat.ThreatIndex = CalcThreatIndex(_config, threat.Profile);
        }
        // The order matters: Solve spends munitions on earlier threats first, so lower-priority
        // threats may find no units left.
        var sortedThreats = threats.OrderByDescending(t => t.Priority).ToList();

        // Fails the whole plan before solving if any threat's matched ammunition type has no spec;
        // later First calls on the catalogue rely on this.
        foreach (var powerType in sortedThreats.Select(t => MatchAmmo(_config, (PowerType)t.Profile.PowerType)).Distinct().ToList())
        {
            if (!_ammoCatalog.Any(a => a.AerosolType == (int)powerType))
                throw new InvalidOperationException($"弹药规格目录中缺少类型: {powerType}");
        }

        result.Best = Solve(sortedThreats, fireUnits, environment);
        result.Critical = DeriveCritical(result.Best);
        return result;
    }

    /// <summary>
    /// Type coefficient, defaulting to 1.0, times typical speed over 60. For example, a coefficient
    /// of 1.5 and a speed of 120 give 1.5 * 2 = 3.
    /// </summary>
    private static float CalcThreatIndex(PlannerConfig config, DroneSpec spec) =>
        config.TypeCoefficient.GetValueOrDefault((DroneType)spec.DroneType, 1.0f) * ((float)spec.TypicalSpeed / 60f);

    /// <summary>
    /// Power types missing from the AmmoMatch table fall back to InertGas.
    /// </summary>
    private static AerosolType MatchAmmo(PlannerConfig config, PowerType power) =>
        config.AmmoMatch.GetValueOrDefault(power, AerosolType.InertGas);

    /// <summary>
    /// Works one threat at a time in the given order with a shared per-unit munitions count. A
    /// threat counts as engaged once any round is assigned, even if fewer than totalRounds were
    /// collected.
    /// </summary>
    private DefensePlan Solve(List<DroneWave> sortedThreats, List<FireUnit> fireUnits, CombatScene env)
    {
        var plan = new DefensePlan();
        var remainingMunitions = new Dictionary<string, int>();
        // Counts are keyed by Id, so units sharing an Id share one count, set from the last of
        // them.
        foreach (var unit in fireUnits) remainingMunitions[unit.Id] = unit.TotalMunitions;

        foreach (var threat in sortedThreats)
        {
            // Units already out of munitions are dropped before candidates are built for this
            // threat.
            var availableUnits = fireUnits.Where(u => remainingMunitions.GetValueOrDefault(u.Id, 0) > 0).ToList();
            var candidates = GenerateCandidates(threat, availableUnits, env);
            if (candidates.Count == 0) { plan.ThreatsUnengaged++; continue; }

            var neededAmmo = MatchAmmo(_config, (PowerType)threat.Profile.PowerType);
            var ammo = _ammoCatalog.First(a => a.AerosolType == (int)neededAmmo);
            var turbulentRadius = ComputeEffectiveRadius(ammo, env).TurbulentRadius;

            var roundsNeeded = CalcRoundsNeeded(threat, ammo, env, false, turbulentRadius);
            var (laneCount, laneSpacing) = _laneDivider.Divide(threat, turbulentRadius);
            // Lanes are spread over (lanes - 1) * spacing. For example, 3 lanes 10 apart span 20;
            // a single lane has no spread.
            var laneSpan = laneCount > 1 ? (laneCount - 1) * laneSpacing : 0f;
            var totalRounds = roundsNeeded * laneCount;
            var overlapOffsetStep = 2f * turbulentRadius * (1f - _config.CloudOverlapRatio);

            var laneRoundsToAssign = new int[laneCount];
            var laneBaseFireTime = new float[laneCount];
            var laneInitialized = new bool[laneCount];
            // Every lane starts needing the same roundsNeeded; the lane pointer below moves on
            // only when a lane's need reaches zero.
            for (var y = 0; y < laneCount; y++) laneRoundsToAssign[y] = roundsNeeded;

            var lane = 0;
            var assigned = 0;
            var pendingAssignments = new List<(FireUnit unit, int roundsFired, List<FireEvent> events)>();

            // EarliestInterceptTime is set to the threat's ArrivalTime for every candidate, so
            // within one threat the order is decided by kill probability, highest first.
            foreach (var candidate in candidates.OrderBy(c => c.EarliestInterceptTime).ThenByDescending(c => c.KillProbability))
            {
                if (assigned >= totalRounds) break;
                var unitRemaining = remainingMunitions.GetValueOrDefault(candidate.Unit.Id, 0);
                if (unitRemaining <= 0) continue;

                while (lane < laneCount && laneRoundsToAssign[lane] <= 0) lane++;
                if (lane >= laneCount) break;

                // A candidate fires at most one round per channel, limited by its remaining
                // munitions and the lane's outstanding rounds. For example, 4 channels, 10
                // munitions and 3 rounds left give 3.
                var alloc = Math.Min(Math.Min(candidate.Unit.TotalChannels, unitRemaining), laneRoundsToAssign[lane]);
                if (alloc <= 0) continue;

                if (!laneInitialized[lane])
                {
                    // The first unit to reach a lane fixes its base fire time from a zero-offset
                    // solution; later rounds in the lane, from any unit, are timed relative to it.
                    var (baseEvents, baseReason) = TryGenerateFireEvents(threat, candidate.Unit, candidate.AmmoType, ammo, env, 0f, lane, laneCount, laneSpan);
                    if (baseEvents.Count == 0)
                    {
                        if (plan.RejectReason == null) plan.RejectReason = baseReason;
                        continue;
                    }
                    laneBaseFireTime[lane] = baseEvents[0].FireTime;
                    laneInitialized[lane] = true;
                }

                // Spacing in time between consecutive rounds, from the cloud diameter, the drone
                // speed in km/h and the unit's channel interval.
                var sequentialInterval = Kinematics.CloudCoverInterval(turbulentRadius * 2f, GetDroneSpeedKph(threat), candidate.Unit.ChannelInterval);
                var candidateAllEvents = new List<FireEvent>();
                // Rounds the lane already received from earlier candidates, so round numbering
                // continues. With roundsNeeded = 4 and 2 already placed, this candidate uses s = 2
                // and 3.
                var roundOffset = roundsNeeded - laneRoundsToAssign[lane];
                // Platforms are numbered unit by unit, so this unit's first platform comes after
                // the channels of every unit before it.
                var unitOffset = fireUnits.TakeWhile(u => u != candidate.Unit).Sum(u => u.TotalChannels);
                var fired = 0;

                // A channel whose solution fails is skipped but still uses up its s and platform
                // index, which leaves gaps in the numbering.
                for (var ch = 0; ch < alloc; ch++)
                {
                    var s = roundOffset + ch;
                    // The offsets are centred on the lane's middle round. For example, with
                    // roundsNeeded = 3, s = 0, 1, 2 gives -1, 0 and +1 times the overlap step.
                    var arcOffset = (s - (roundsNeeded - 1) / 2.0f) * overlapOffsetStep;
                    var (events, reason) = TryGenerateFireEvents(threat, candidate.Unit, candidate.AmmoType, ammo, env, arcOffset, lane, laneCount, laneSpan);
                    if (events.Count == 0)
                    {
                        if (plan.RejectReason == null) plan.RejectReason = reason;
                        continue;
                    }
                    foreach (var evt in events)
                    {
                        // Replaces the slack-based time from TryGenerateFireEvents with the lane's
                        // base time plus s intervals, so rounds march along the route in order.
                        evt.FireTime = laneBaseFireTime[lane] + s * sequentialInterval;
                        // Each channel gets a platform index that does not collide with other
                        // units: the channels of the units before it + channel.
                        evt.PlatformIndex = unitOffset + ch;
                    }
                    candidateAllEvents.AddRange(events);
                    fired++;
                }

                // Only rounds that got fire events are counted and deducted; the lane's remaining
                // rounds go to the next candidate.
                if (fired == 0) continue;
                // Held in a pending list and committed to the plan only after the threat gets at
                // least one round.
                pendingAssignments.Add((candidate.Unit, fired, candidateAllEvents));
                remainingMunitions[candidate.Unit.Id] -= fired;
                laneRoundsToAssign[lane] -= fired;
                assigned += fired;
            }

            // No usable round for any candidate. Munitions were not deducted, because fired stayed
            // zero for every candidate.
            if (assigned <= 0)
            {
                if (plan.RejectReason == null)
                    plan.RejectReason = $"候选{candidates.Count}个，弹药需求{totalRounds}发，实际收集0发";
                plan.ThreatsUnengaged++;
                continue;
            }

            foreach (var (unit, roundsFired, events) in pendingAssignments)
            {
                plan.Assignments.Add(new UnitAssignment
                {
                    FireUnitId = unit.Id,
                    DroneWaveId = threat.WaveId,
                    AmmoType = neededAmmo,
                    RoundsFired = roundsFired,
                    FirstFireTime = events.Count > 0 ? events[0].FireTime : 0f,
                    FireEvents = events
                });
                plan.MergedSchedule.AddRange(events);
            }
            plan.ThreatsEngaged++;
        }

        // Builds the single timeline of every fire event over all threats.
        plan.MergedSchedule.Sort((a, b) => a.FireTime.CompareTo(b.FireTime));

        var probabilities = new List<float>();
        foreach (var threat in sortedThreats)
        {
            var ammo = _ammoCatalog.FirstOrDefault(s => s.AerosolType == (int)MatchAmmo(_config, (PowerType)threat.Profile.PowerType));
            var rounds = plan.Assignments.Where(a => a.DroneWaveId == threat.WaveId).Sum(a => a.RoundsFired);
            if (rounds > 0)
                probabilities.Add(ComputeInterceptProbability(threat, ammo, rounds, env));
        }
        // Only engaged threats enter the average, so unengaged threats do not lower
        // OverallProbability.
        plan.OverallProbability = probabilities.Count > 0 ? probabilities.Average() : 0f;

        var rejectReasons = new List<string>();
        // Builds a reason for each unengaged threat, checking in turn: no unit carries its
        // ammunition, detection too late, window shorter than expansion, and otherwise the first
        // reject reason recorded during solving.
        foreach (var threat in sortedThreats)
        {
            if (plan.Assignments.Any(a => a.DroneWaveId == threat.WaveId)) continue;

            var ammo = MatchAmmo(_config, (PowerType)threat.Profile.PowerType);
            var units = fireUnits.Where(u => u.AmmoTypes.Contains(ammo)).ToList();
            if (units.Count == 0) { rejectReasons.Add($"威胁 {threat.WaveId}: 无火力单元装载 {ammo} 弹药"); continue; }

            var ammoSpec = _ammoCatalog.First(a => a.AerosolType == (int)ammo);
            var expansionTime = ComputeEffectiveRadius(ammoSpec, env).ExpansionTime;
            var speed = GetDroneSpeedMs(threat);
            // The arc nearest the straight-line midpoint of the first and last waypoints, the same
            // reference point GenerateCandidates uses.
            var midArc = RouteGeometry.ArcLengthNearestTo(threat.Waypoints, (float)(threat.Waypoints[0].PosX + threat.Waypoints[^1].PosX) / 2f, (float)(threat.Waypoints[0].PosZ + threat.Waypoints[^1].PosZ) / 2f);
            var detectDist = midArc - threat.DetectArc;

            if (detectDist <= 0)
            {
                var (ix, _, iz) = RouteGeometry.PositionAt(threat.Waypoints, midArc);
                // The suggested range is the smallest horizontal distance from a capable unit to
                // that point.
                var minExpansionRadius = units.Min(u => MathF.Sqrt((ix - u.Position.X) * (ix - u.Position.X) + (iz - u.Position.Z) * (iz - u.Position.Z)));
                rejectReasons.Add($"威胁 {threat.WaveId}: 探测边界在拦截点之后，建议探测范围≥{minExpansionRadius:F0}m");
            }
            else if (detectDist / speed <= expansionTime)
            {
                // The latest arc where a cloud could still finish expanding, clamped at 0. For
                // example, midArc 1000, speed 20 m/s, expansion 5 s and margin 2 s give 1000 - 140
                // = 860.
                var interceptArc = Math.Max(0, midArc - speed * (expansionTime + _config.TimingSafetyMargin));
                var (px, _, pz) = RouteGeometry.PositionAt(threat.Waypoints, interceptArc);
                var minExpansionRadius = units.Min(u => MathF.Sqrt((px - u.Position.X) * (px - u.Position.X) + (pz - u.Position.Z) * (pz - u.Position.Z)));
                rejectReasons.Add($"威胁 {threat.WaveId}: 拦截窗口不足（{detectDist / speed:F1}s<膨胀{expansionTime:F1}s），建议探测范围≥{minExpansionRadius:F0}m（最晚弧长{interceptArc:F0}m）");
            }
            else
            {
                var reason = plan.RejectReason != null ? $"（{plan.RejectReason}）" : "";
                rejectReasons.Add($"威胁 {threat.WaveId}: 候选存在但分配失败{reason}");
            }
        }

        plan.Summary = plan.ThreatsEngaged > 0
            ? $"分配 {plan.ThreatsEngaged} 个威胁，{plan.ThreatsUnengaged} 个无方案" + (rejectReasons.Count > 0 ? "。原因: " + string.Join("; ", rejectReasons) : "")
            : "无威胁被分配拦截方案" + (rejectReasons.Count > 0 ? "。原因: " + string.Join("; ", rejectReasons) : "");
        return plan;
    }

    /// <summary>
    /// The first waypoint's speed stands for the whole route and is used as km/h; zero or negative
    /// stops the whole plan with an exception.
    /// </summary>
    private static float GetDroneSpeedKph(DroneWave threat)
    {
        var speed = (float)threat.Waypoints[0].Speed;
        if (speed <= 0f) throw new InvalidOperationException($"威胁 {threat.WaveId}: 航路点速度必须 > 0");
        return speed;
    }

    /// <summary>
    /// Converts km/h to m/s: 72 km/h gives 20 m/s.
    /// </summary>
    private static float GetDroneSpeedMs(DroneWave threat) => GetDroneSpeedKph(threat) / 3.6f;

    /// <summary>
    /// The drone's flight time from the detection arc to midArc must exceed expansion plus delivery
    /// time. For example, 600 m at 20 m/s is 30 s, which beats 10 s expansion plus 5 s delivery.
    /// </summary>
    internal static bool HasInterceptWindow(DroneWave threat, float midArc, float expansionTime, float deliveryTime)
    {
        var detectDist = midArc - threat.DetectArc;
        if (detectDist <= 0) return false;
        return detectDist / GetDroneSpeedMs(threat) > expansionTime + deliveryTime;
    }

    /// <summary>
    /// Every candidate for a threat is built from the same ammunition, effective radius and
    /// midpoint; only units that carry that ammunition are tried.
    /// </summary>
    private List<InterceptCandidate> GenerateCandidates(DroneWave threat, List<FireUnit> availableUnits, CombatScene env)
    {
        var candidates = new List<InterceptCandidate>();
        var neededAmmo = MatchAmmo(_config, (PowerType)threat.Profile.PowerType);
        var ammo = _ammoCatalog.First(a => a.AerosolType == (int)neededAmmo);
        var (effectiveR, expansionTime, _) = ComputeEffectiveRadius(ammo, env);
        var mid = ThreatMidpoint(threat);
        var midArc = RouteGeometry.ArcLengthNearestTo(threat.Waypoints, mid.X, mid.Z);

        foreach (var unit in availableUnits)
        {
            if (!unit.AmmoTypes.Contains(neededAmmo)) continue;
            var candidate = BuildCandidate(threat, unit, neededAmmo, ammo, effectiveR, expansionTime, mid, midArc, env);
            if (candidate != null) candidates.Add(candidate);
        }
        return candidates;
    }

    private InterceptCandidate? BuildCandidate(DroneWave threat, FireUnit unit, AerosolType ammoType, AmmunitionSpec ammo, float effectiveR, float expansionTime, Vector3 mid, float midArc, CombatScene env)
    {
        var dx = mid.X - unit.Position.X;
        var dz = mid.Z - unit.Position.Z;
        var distToMid = (float)Math.Sqrt(dx * dx + dz * dz);

        if (unit.MuzzleVelocity <= 0f) return null;
        var velocitySq = unit.MuzzleVelocity * unit.MuzzleVelocity;
        // v²/g is the flat-ground maximum range, reached at 45°; with v = 100 m/s it is about 1019
        // m.
        var maxRange = velocitySq / ParabolicMotion.G;
        if (distToMid > maxRange) return null;

        // Horizontal speed never exceeds muzzle velocity, so distance over velocity is the
        // shortest possible flight time.
        var minTravelActual = distToMid / unit.MuzzleVelocity;
        if (minTravelActual > threat.ArrivalTime) return null;

        if (!HasInterceptWindow(threat, midArc, expansionTime, minTravelActual)) return null;

        var speed = GetDroneSpeedMs(threat);
        var exposureS = _damageModel.RequiredExposureSeconds((DroneType)threat.Profile.DroneType, (PowerType)threat.Profile.PowerType, ammoType);
        // Seconds the drone takes to cross one cloud diameter. For example, radius 10 m at 20 m/s
        // gives 1 s, and with 2 s of exposure needed the kill probability is 0.5 before the cap.
        var expansionAvailableS = effectiveR * 2f / speed;
        var killProb = Math.Min(_config.MaxInterceptProbability, expansionAvailableS / exposureS);

        return new InterceptCandidate { Unit = unit, AmmoType = ammoType, EarliestInterceptTime = threat.ArrivalTime, KillProbability = killProb };
    }

    /// <summary>
    /// The turbulent radius is the cloud radius at 30 s. The returned radius is the model's radius
    /// at the time it takes to reach that size.
    /// </summary>
    private (float Radius, float ExpansionTime, float TurbulentRadius) ComputeEffectiveRadius(AmmunitionSpec ammo, CombatScene env)
    {
        var expModel = new CloudExpansionModel(ammo, env);
        var turb = expModel.RadiusAt(30f);
        var tReach = expModel.TimeToReach(turb);
        return (expModel.RadiusAt(tReach), tReach, turb);
    }

    /// <summary>
    /// Route length the drone must spend inside clouds, divided into rounds spaced by the overlap
    /// offset. For example, radius 10 with overlap ratio 0.25 spaces cloud centres 15 m apart.
    /// </summary>
    private int CalcRoundsNeeded(DroneWave threat, AmmunitionSpec ammo, CombatScene env, bool isAirBased, float turbulentRadius)
    {
        var expModel = new CloudExpansionModel(ammo, env);
        var speed = GetDroneSpeedMs(threat);
        var exposureS = _damageModel.RequiredExposureSeconds((DroneType)threat.Profile.DroneType, (PowerType)threat.Profile.PowerType, (AerosolType)ammo.AerosolType);
        var travelMeters = exposureS * speed;
        var overlapOffset = 2f * turbulentRadius * (1f - _config.CloudOverlapRatio);
        return expModel.RoundsNeeded(travelMeters, overlapOffset);
    }

    private float ComputeInterceptProbability(DroneWave threat, AmmunitionSpec ammo, int rounds, CombatScene env)
    {
        var speed = GetDroneSpeedMs(threat);
        var (effectiveR, _, _) = ComputeEffectiveRadius(ammo, env);
        // Equals 2R times rounds over speed: R = 5, 3 rounds and 10 m/s give 3 s, and with 6 s of
        // exposure needed the result is 0.5, capped by MaxInterceptProbability.
        var passTime = (2f * effectiveR * (rounds - 1) + 2f * effectiveR) / speed;
        var neededAmmo = (AerosolType)ammo.AerosolType;
        var exposureS = _damageModel.RequiredExposureSeconds((DroneType)threat.Profile.DroneType, (PowerType)threat.Profile.PowerType, neededAmmo);
        return Math.Min(_config.MaxInterceptProbability, passTime / exposureS);
    }

    /// <summary>
    /// Returns either one fire event or an empty list with a reason. targetOffset shifts the aim
    /// point along the route, and lane, laneCount and formationWidth shift it sideways.
    /// </summary>
    private (List<FireEvent> events, string? reason) TryGenerateFireEvents(
        DroneWave threat, FireUnit unit, AerosolType ammoType, AmmunitionSpec ammo, CombatScene env,
        float targetOffset, int lane, int laneCount, float formationWidth)
    {
        var events = new List<FireEvent>();
        var waypoints = threat.Waypoints;
        if (waypoints == null || waypoints.Count < 2) return (events, "航路无效");

        var expModel = new CloudExpansionModel(ammo, env);
        var tReach = expModel.TimeToReach(expModel.TurbulentRadius);
        var expansionFactor = _config.ExpansionFactor;
        // Expansion time is the time to turbulent radius scaled by ExpansionFactor. strictTime
        // below is the model's time to reach the radius at that moment, and it is used as the
        // expansion delay from here on.
        var expansionTime = tReach * expansionFactor;
        var expandedRadius = expModel.RadiusAt(expansionTime);
        var strictTime = expModel.TimeToReach(expandedRadius);
        var density = expModel.DensityAt(strictTime);

        // Rejects the ammunition outright if the cloud is too thin at that moment; every channel
        // for this ammunition would fail the same way.
        if (density < (float)ammo.EffectiveConcentration)
            return (events, $"云团密度{density:E2}<有效阈值{ammo.EffectiveConcentration:E2}");

        var speed = GetDroneSpeedKph(threat);
        if (speed <= 0f)
            return (events, "目标速度无效");

        var mid = ThreatMidpoint(threat);
        var midArc = RouteGeometry.ArcLengthNearestTo(waypoints, mid.X, mid.Z);

        // Intercept arc for a round that needs the reaction time plus expansion; a non-positive
        // result falls back to the route midpoint.
        var p0Arc = InterceptCalculator.Compute(waypoints, threat.DetectArc, speed, _config.ReactionTime + strictTime, unit.Position, unit.MuzzleVelocity).Item1;
        var rawArc = p0Arc > 0f ? p0Arc : midArc;
        var arc = rawArc + targetOffset;
        var triggerDist = arc - threat.DetectArc;

        if (triggerDist < 0)
            return (events, $"探测边界在拦截点之后（{threat.DetectArc:F0}m≥{arc:F0}m）");

        var travelTime = RouteGeometry.TravelTimeTo(waypoints, triggerDist, speed);
        // deliveryWindow is the time from detection to the aim point minus expansion time. A shell
        // must land within it, so it must be positive.
        var deliveryWindow = travelTime - strictTime;
        if (deliveryWindow <= 0)
            return (events, $"膨胀{strictTime:F1}s≥到达{travelTime:F1}s");

        // Axis 0 shifts X, 1 shifts height Y and changes dy below, and anything else, including a
        // missing route, shifts Z.
        var lateralAxis = threat.Route?.LateralAxis ?? 2;
        // Lanes are shifted from 0 up to formationWidth on one side of the route, not centred on
        // it. For example, 3 lanes over 20 give shifts 0, 10 and 20.
        var offset = laneCount > 1 ? formationWidth / (laneCount - 1) : 0f;
        var lateralShift = lane * offset;

        var (bx, by, bz) = RouteGeometry.PositionAt(waypoints, arc);

        var cx = bx;
        var cy = by;
        var cz = bz;
        if (lateralAxis == 0) cx += lateralShift;
        else if (lateralAxis == 1) cy += lateralShift;
        else cz += lateralShift;

        var (wxComp, _, wzComp) = Kinematics.WindToVector((WindDirection)env.WindDirection, (float)env.WindSpeed);
        // The aim point is moved upwind by wind speed times expansion time, so drift carries the
        // cloud back over the route.
        var coordX = cx - wxComp * strictTime;
        var coordZ = cz - wzComp * strictTime;
        var dx = coordX - unit.Position.X;
        var dz = coordZ - unit.Position.Z;
        var dist = (float)Math.Sqrt(dx * dx + dz * dz);

        var muzzle = unit.MuzzleVelocity;
        if (muzzle <= 0f)
            throw new InvalidOperationException($"单元 {unit.Id}: MuzzleVelocity={muzzle} 必须>0");

        var dy = cy - unit.Position.Y;
        var angles = ParabolicMotion.SolveAngles(dist, dy, muzzle);
        if (angles == null)
            return (events, $"目标超出弹道射程: dist={dist:F0}m");

        float? bestAngle = null, bestFlightTime = null, bestSlack = null;
        foreach (var trial in new[] { angles.Value.Item1, angles.Value.Item2 })
        {
            var shell = new ParabolicMotion(muzzle, trial, 0, 0);
            var times = shell.GetFlightTimes(dy);
            foreach (var t in times)
            {
                // Drops flight times whose horizontal distance misses the target by more than 0.5
                // m.
                if (Math.Abs(muzzle * (float)Math.Cos(trial) * t - dist) > 0.5f) continue;

                // Only solutions that land within deliveryWindow are kept. The smallest slack wins
                // and becomes the delay before firing.
                var timeDiff = deliveryWindow - t;
                if (timeDiff <= 0) continue;

                // The smallest positive slack means the longest flight that still lands in time.
                // For example, a 12 s window with flights of 3 s and 9 s picks the 9 s flight,
                // fired at 3 s.
                if (bestSlack == null || timeDiff < bestSlack.Value)
                {
                    bestAngle = trial;
                    bestFlightTime = t;
                    bestSlack = timeDiff;
                }
            }
        }

        if (bestAngle == null)
            return (events, $"所有弹道解均不可行: dist={dist:F0}m");

        var launchAngle = bestAngle.Value;
        var flightDuration = bestFlightTime!.Value;
        // Fire time is the slack, measured on the same clock as the detection-based window; Solve
        // later overwrites it with lane timing.
        var fireTime = bestSlack!.Value;
        events.Add(new FireEvent
        {
            FireTime = fireTime, PlatformIndex = 0,
            TargetX = coordX, TargetY = cy, TargetZ = coordZ,
            MuzzleVelocity = muzzle, LaunchAngle = launchAngle, FlightDuration = flightDuration
        });
        return (events, null);
    }

    /// <summary>
    /// Copies the counts of the best plan and shortens every assignment; its probability is set to
    /// the threshold, not computed.
    /// </summary>
    private DefensePlan DeriveCritical(DefensePlan best)
    {
        var critical = new DefensePlan { ThreatsEngaged = best.ThreatsEngaged, ThreatsUnengaged = best.ThreatsUnengaged };
        foreach (var a in best.Assignments)
        {
            int critRounds = a.RoundsFired;
            // Keeps the smallest r with r / RoundsFired at or above the threshold, never going
            // below 2 unless only one round was fired. For example, 4 rounds with threshold 0.5
            // keep 2.
            for (int r = a.RoundsFired; r > 1; r--)
            {
                var kp = (float)r / a.RoundsFired;
                if (kp < _config.CriticalProbabilityThreshold) break;
                critRounds = r;
            }
            var ca = new UnitAssignment
            {
                FireUnitId = a.FireUnitId, DroneWaveId = a.DroneWaveId, AmmoType = a.AmmoType,
                RoundsFired = critRounds, FirstFireTime = a.FirstFireTime,
                FireEvents = a.FireEvents.Take(critRounds).ToList()
            };
            critical.Assignments.Add(ca);
            critical.MergedSchedule.AddRange(ca.FireEvents);
        }
        critical.MergedSchedule.Sort((a, b) => a.FireTime.CompareTo(b.FireTime));
        critical.OverallProbability = _config.CriticalProbabilityThreshold;
        critical.Summary = "临界方案：刚好满足 50% 拦截概率";
        return critical;
    }

    /// <summary>
    /// Average of the first and last waypoints, not a point measured along the route; with fewer
    /// than two waypoints it is the origin at typical altitude.
    /// </summary>
    private static Vector3 ThreatMidpoint(DroneWave threat)
    {
        if (threat.Waypoints.Count < 2)
            return new Vector3(0, (float)threat.Profile.TypicalAltitude, 0);
        var first = threat.Waypoints[0];
        var last = threat.Waypoints[^1];
        return new Vector3(
            (float)(first.PosX + last.PosX) / 2f,
            (float)(first.PosY + last.PosY) / 2f,
            (float)(first.PosZ + last.PosZ) / 2f);
    }
}
