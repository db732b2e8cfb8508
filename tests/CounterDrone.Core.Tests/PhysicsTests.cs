/*
 * Checks the geometry and physics helpers against hand-computed numbers: ballistic angles and
 * flight times, wind and route geometry in X-east, Z-north metres with km/h speeds, sensor
 * coverage and first detection, intercept timing, cloud growth and dissipation, damage values, and
 * formation offsets on a drone entity.
 */
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;
using CounterDrone.Core.Simulation;

namespace CounterDrone.Core.Tests;

public class PhysicsTests
{
    /// <summary>
    /// Speed defaults to 36 km/h, which is 10 m/s, so travel times are easy to check.
    /// </summary>
    private static Waypoint P(double x, double y, double z, double speed = 36) => new() { PosX = x, PosY = y, PosZ = z, Speed = speed };

    [Fact]
    public void Ballistics_LowPreferenceIsTheFlatAngleAndFlightTimesMatchTheRange()
    {
        // range 1000 m at 150 m/s on level ground: sin 2θ = 1000 g / v², θ ≈ 12.9° or 77.1°
        float flat = 0.5f * MathF.Asin(1000f * ParabolicMotion.G / (150f * 150f));
        var low = ParabolicMotion.SolveAngle(1000, 0, 150, TrajectoryPreference.Low)!.Value;
        var high = ParabolicMotion.SolveAngle(1000, 0, 150, TrajectoryPreference.High)!.Value;

        Assert.Equal(flat, low, 3);
        Assert.Equal(MathF.PI / 2 - flat, high, 3);
        Assert.Equal(low, Kinematics.CalculateLaunchAngle(1000, 150, 0), 5);
        float t = Kinematics.ParabolicTimeOfFlight(1000, low, 150);
        Assert.Equal(t, Kinematics.ParabolicShellTime(1000, 0, 150), 4);
        Assert.Equal(t, new ParabolicMotion(150, low).GetFlightTimes(0).Single(), 2);
        // Out of reach: the level-ground maximum range v²/G is 22500/G, about 2.3 km for G near
        // 9.81, which is less than 5000 m.
        Assert.Null(ParabolicMotion.SolveAngles(5000, 0, 150));
        Assert.Throws<ArgumentException>(() => Kinematics.CalculateLaunchAngle(5000, 150, 0));
        // Dropping 100 m from rest takes √(2·100/9.81) ≈ 4.515 s.
        Assert.Equal(4.515f, Kinematics.AirDropFallTime(100, 0), 3);
        // With the extra argument 10 the fall time changes, but AirDropPosition at that time must
        // still give altitude 0.
        float climbing = Kinematics.AirDropFallTime(100, 0, 10);
        Assert.Equal(0f, Kinematics.AirDropPosition(0, 100, 0, 0, 10, 0, climbing).altitude, 2);
    }

    [Fact]
    public void WindAndRouteGeometry_UseXEastZNorthAndKilometresPerHour()
    {
        var (wx, _, wz) = Kinematics.WindToVector(WindDirection.E, 10);
        Assert.Equal(10f, wx, 4);
        Assert.Equal(0f, wz, 4);

        // Two 500 m legs in X–Z, (0,0)→(300,400)→(300,900), total 1000. Arc 700 is 200 m into the
        // second leg, at z = 600, and arc 5000 clamps to the end. Point (400, 600) is nearest to
        // arc 700, 500 m at 36 km/h takes 50 s, and the tangent at arc 800 is the second leg's
        // direction (0, 1).
        var route = new List<Waypoint> { P(0, 100, 0), P(300, 100, 400), P(300, 100, 900) };
        Assert.Equal(1000f, RouteGeometry.TotalLength(route), 3);
        Assert.Equal((300f, 100f, 600f), RouteGeometry.PositionAt(route, 700));
        Assert.Equal((300f, 100f, 900f), RouteGeometry.PositionAt(route, 5000));
        Assert.Equal(700f, RouteGeometry.ArcLengthNearestTo(route, 400, 600), 2);
        Assert.Equal(50f, RouteGeometry.TravelTimeTo(route, 500, 36), 3);
        Assert.Equal((0f, 1f), RouteGeometry.TangentAt(route, 800));
    }

    [Fact]
    public void Detection_CoversByHorizontalRangeAltitudeAndElevation()
    {
        Assert.Equal(3000f, DetectionCalculator.EffectiveRange(0, 8000, 0, 3000));
        Assert.Equal(5000f, DetectionCalculator.EffectiveRange(5000, 8000, 0, 3000));

        var sensor = new Vector3(0, 0, 0);
        float none = float.MaxValue;
        // Range is horizontal: (900, 5000) is 900 m out and is covered despite its height, while
        // 1100 m is not. A 100 limit rejects height 50; a 45 limit rejects elevation atan(600/500)
        // ≈ 50.2°.
        Assert.True(DetectionCalculator.IsInCoverage(new Vector3(900, 5000, 0), sensor, 1000, none, none, none, none));
        Assert.False(DetectionCalculator.IsInCoverage(new Vector3(1100, 0, 0), sensor, 1000, none, none, none, none));
        Assert.False(DetectionCalculator.IsInCoverage(new Vector3(500, 50, 0), sensor, 1000, none, none, 100, none));
        Assert.False(DetectionCalculator.IsInCoverage(new Vector3(500, 600, 0), sensor, 1000, none, 45, none, none));

        // Flying along X from 3000 to 0, the drone first comes within 1000 m horizontally at x =
        // 1000, which is arc 2000; the test accepts up to 2050.
        var route = new List<Waypoint> { P(3000, 500, 0), P(0, 500, 0) };
        var source = new DetectionSource { Position = sensor, RadarRange = 1000, Accuracy = 20 };
        var (arc, accuracy) = DetectionCalculator.EarliestDetection(route, [source], 10000);
        Assert.InRange(arc, 2000f, 2050f);
        Assert.Equal(20f, accuracy);
        var far = new DetectionSource { Position = new Vector3(0, 0, 5000), RadarRange = 1000 };
        // A sensor 5000 m off the route never covers it, reported as MaxValue for both arc and
        // accuracy.
        Assert.Equal((float.MaxValue, float.MaxValue), DetectionCalculator.EarliestDetection(route, [far], 10000));
    }

    [Fact]
    public void Intercept_AimsWhereAShellCanMeetTheDroneAfterTheReactionTime()
    {
        var route = new List<Waypoint> { P(6600, 500, 0), P(0, 500, 0) };
        var (arc, shellTime, _) = InterceptCalculator.Compute(route, 600, 200, 32, new Vector3(0, 50, 0), 200);

        // At 200 km/h the drone flies 55.6 m/s. The shell's flight time must equal the drone's
        // time from arc 600 to the aim arc less 32 s, and 200 m/s times that time must reach the
        // aim point from (0, 50) once the gravity drop ½·9.81·t² is added back.
        float available = (arc - 600) / (200 / 3.6f) - 32;
        Assert.Equal(available, shellTime, 2);
        var (x, y, _) = RouteGeometry.PositionAt(route, arc);
        float reach = MathF.Sqrt(x * x + MathF.Pow(y - 50 + 0.5f * 9.81f * shellTime * shellTime, 2));
        Assert.Equal(200 * shellTime, reach, 0);
        // Starting at arc 6600, the route's end, leaves no intercept, so all results are zero.
        Assert.Equal((0f, 0f, 0f), InterceptCalculator.Compute(route, 6600, 200, 32, new Vector3(0, 50, 0), 200));

        // Air drop from 1000 m to 500 m (about 10.1 s) while cruising at 50 m/s along the route,
        // from the route's arc 4500 beside the platform.
        var (dropArc, dropTime, _) = InterceptCalculator.ComputeHorizontal(
            [P(9500, 500, 0), P(0, 500, 0)], 1000, 200, 5, new Vector3(5000, 1000, 0), 50, 1000, 500);
        // Falling 500 m takes √(1000/9.81) ≈ 10.1 s, carrying the drop 50 × 10.1 ≈ 505 m. The
        // platform's x of 5000 lies at arc 4500 on a route starting at x 9500.
        Assert.Equal(4500f + 50f * MathF.Sqrt(1000f / 9.81f), dropArc, 1);
        Assert.Equal((dropArc - 1000) / (200 / 3.6f) - 5, dropTime, 2);
    }

    [Fact]
    public void Clouds_GrowWithTheSquareRootOfTimeAndDissipate()
    {
        var ammo = new AmmunitionSpec { BurstChargeKg = 1, TurbulentExpansionK = 20, Phase2Duration = 30, SourceStrength = 50, MaxDuration = 40, MaxRadius = 1000, EffectiveConcentration = 1e-6, CoreDensity = 1 };
        var scene = new CombatScene { WindSpeed = 5, WindDirection = (int)WindDirection.N };
        var model = new CloudExpansionModel(ammo, scene);

        Assert.Equal(3.3f, model.InitialRadius, 3);
        // Radius grows as InitialRadius + K√t: at 9 s, 3.3 + 20 × 3 = 63.3, and TimeToReach
        // inverts this.
        Assert.Equal(3.3f + 20 * 3, model.RadiusAt(9), 3);
        Assert.Equal(9f, model.TimeToReach(63.3f), 3);
        Assert.Equal(3, model.RoundsNeeded(250, 100));
        Assert.Throws<ArgumentException>(() => new CloudExpansionModel(new AmmunitionSpec { BurstChargeKg = 0 }, scene));

        var puff = new GaussianPuffDispersion();
        puff.Initialize(ammo, scene, new Vector3(0, 500, 0), 0);
        // 90 ticks of 0.1 s are 9 s: the puff radius must match the model, and a 5 m/s north wind
        // moves the centre 45 m along +Z.
        for (int i = 0; i < 90; i++) puff.Tick(0.1f, 5, WindDirection.N);
        Assert.Equal(model.RadiusAt(9), puff.Radius, 1);
        Assert.Equal(45f, puff.Center.Z, 1);
        // Core density is the source strength spread over the sphere volume (4/3)πr³; dissipation
        // must come at MaxDuration, 40 s.
        Assert.Equal(50 / (4f / 3f * MathF.PI * MathF.Pow(puff.Radius, 3)), puff.CoreDensity, 6);
        for (int i = 0; i < 400 && !puff.IsDissipated; i++) puff.Tick(0.1f, 5, WindDirection.N);
        Assert.True(puff.IsDissipated);
        Assert.Equal(40f, puff.Elapsed, 0);

        // calm air: no downwind step, the cloud keeps its last radius and still ends at MaxDuration
        var calm = new GaussianPuffDispersion();
        calm.Initialize(ammo, scene, new Vector3(0, 500, 0), 0);
        for (int i = 0; i < 1000 && !calm.IsDissipated; i++) calm.Tick(0.1f, 0, WindDirection.N);
        Assert.True(calm.IsDissipated);
        Assert.Equal(40f, calm.Elapsed, 0);
        // With Phase2Duration 30, the calm-air radius stays at RadiusAt(30) = 3.3 + 20√30 ≈ 112.8.
        Assert.Equal(model.RadiusAt(30), calm.Radius, 0.5f);
    }

    [Fact]
    public void Damage_DependsOnTheAerosolTypeAndPower()
    {
        var router = new DamageModelRouter();
        Assert.Equal(0.225f, router.CalculateDamage(DroneType.FixedWing, PowerType.Piston, AerosolType.InertGas, 1, 1, 1), 4);
        Assert.Equal(1f / 0.15f, router.RequiredExposureSeconds(DroneType.Rotor, PowerType.Electric, AerosolType.InertGas), 3);
        Assert.Equal(1.105f, router.CalculateDamage(DroneType.HighSpeed, PowerType.Jet, AerosolType.ActiveMaterial, 1, 0, 0.05f), 4);
        Assert.Equal(0.005f, router.CalculateDamage(DroneType.HighSpeed, PowerType.Jet, AerosolType.ActiveMaterial, 1, 0, 0.1f), 4);
        Assert.Equal(0f, router.RequiredExposureSeconds(DroneType.HighSpeed, PowerType.Jet, AerosolType.ActiveMaterial));
        Assert.Equal(0.03f * MathF.Exp(3f), router.CalculateDamage(DroneType.HighSpeed, PowerType.Jet, AerosolType.ActiveFuel, 1, 10, 1), 4);
        Assert.Equal(DamageStage.AttitudeLoss, router.GetDamageStage(0.6f));
        Assert.Equal(DamageStage.Destroyed, router.GetDamageStage(1f));
        // A line from x −50 to 50 through a sphere of radius 10 at the origin has a 20 m chord;
        // offset by 20 in y, it misses and gives 0.
        Assert.Equal(20f, DamageAssessment.PathInSphere(-50, 0, 0, 50, 0, 0, 0, 0, 0, 10), 3);
        Assert.Equal(0f, DamageAssessment.PathInSphere(-50, 20, 0, 50, 20, 0, 0, 0, 0, 10));
    }

    [Fact]
    public void FormationOffsets_FollowTheRoutePlanAxes()
    {
        var spec = new DroneSpec { Id = "d" };
        var route = new List<Waypoint> { P(1000, 500, 0), P(0, 500, 0) };
        DroneEntity Drone(int latAxis, int lonAxis) => new("d1", "w", spec, route, 2, 30, 1, 40, FormationMode.Formation, latAxis, lonAxis);

        var xz = Drone(0, 2);
        // The route heads toward −X from (1000, 500, 0). Swapping the two axis arguments moves the
        // offsets between X and Z, giving (1060, 500, −40) and (960, 500, 60).
        Assert.Equal((1060f, 500f, -40f), (xz.PosX, xz.PosY, xz.PosZ));
        var zx = Drone(2, 0);
        Assert.Equal((960f, 500f, 60f), (zx.PosX, zx.PosY, zx.PosZ));

        // 10 s at 36 km/h, which is 10 m/s, moves the drone 100 m along −X, from 960 to 860;
        // damage 1 then destroys it.
        zx.Update(10);
        Assert.Equal(860f, zx.PosX, 2);
        zx.ApplyDamage(1);
        Assert.Equal(DroneStatus.Destroyed, zx.Status);
    }
}
