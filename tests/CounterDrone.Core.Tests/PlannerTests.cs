/*
 * Checks the interception planner against the piston demo. PlanPistonDemo builds a one-drone wave,
 * a radar and ground fire units from the seeded demo and passes them to the planner. The tests
 * then check the best and critical plans it returns, how fire events are numbered across units and
 * counted as rounds, and the summaries it gives when it cannot plan. The last test loads
 * planner_config.json and checks that bad or missing settings are refused.
 */
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Tests;

public class PlannerTests
{
    /// <summary>The piston demo's threat, ground units at the origin (one of four channels unless given) and a radar of the given range.</summary>
    private static PlannerResult PlanPistonDemo(TestHost h, float radarRange, bool withUnit = true, bool withThreat = true, List<FireUnit>? units = null)
    {
        // The demo is seeded when the host opens its database, so the null-forgiving operator only
        // turns a missing demo into an exception on the next line.
        var detail = h.Scenarios.GetScenarioDetail(h.DemoId("活塞拦截"))!;
        // Default is one ground unit with four channels on its single gun and four munitions.
        // Tests that check numbering across units pass their own list.
        units ??= [GroundUnit("fu0", 4, 4)];
        // The wave takes the demo's first route and its "default" waypoint group, which every
        // seeded demo has according to StartupTests.
        var wave = new DroneWave
        {
            WaveId = "default", Profile = h.Db.Find<DroneSpec>("shahed"), Quantity = 1,
            Route = detail.Routes[0], Waypoints = detail.WaypointGroups["default"],
        };
        // The radar stands at the ground units' position, so radarRange alone sets how early the
        // threat is found. 6000 gives a plan, 2500 finds it too late, and 6200 finds it so early
        // that the lane's first round has no fire solution.
        var radar = new DetectionSource { Position = new Vector3(0, 0, 50), RadarRange = radarRange, Accuracy = 30 };
        // Switched-off units or threats are passed as empty lists rather than null, so the
        // planner's own "nothing to plan" summaries are reached.
        return h.Planner().Plan(withUnit ? units : [], withThreat ? [wave] : [], detail.Scene, [radar]);
    }

    private static FireUnit GroundUnit(string id, int channels, int munitions) => new()
    {
        Id = id, Type = PlatformType.GroundBased, Position = new Vector3(0, 0, 50), GunCount = 1,
        ChannelsPerGun = channels, TotalMunitions = munitions, AmmoTypes = [AerosolType.InertGas], MuzzleVelocity = 200,
    };

    [Fact]
    public void Plan_GivesAScheduleAndACriticalPlan()
    {
        using var h = new TestHost();
        var result = PlanPistonDemo(h, 6000);

        Assert.Equal(1, result.Best.ThreatsEngaged);
        Assert.NotEmpty(result.Best.MergedSchedule);
        Assert.All(result.Best.MergedSchedule, e => Assert.InRange(e.FlightDuration, 0.1f, 60f));
        // Comparing the schedule with its sorted copy requires that it already comes out in
        // fire-time order.
        Assert.Equal(result.Best.MergedSchedule.OrderBy(e => e.FireTime), result.Best.MergedSchedule);
        Assert.NotEmpty(result.Critical.MergedSchedule);
        Assert.True(result.Critical.MergedSchedule.Count <= result.Best.MergedSchedule.Count);
        Assert.StartsWith("分配 1 个威胁", result.Best.Summary);

        var swarm = new DroneWave { Quantity = 3, Route = new RoutePlan { FormationMode = (int)FormationMode.Swarm, LateralSpacing = 50 } };
        Assert.Equal((3, 50f), new DefaultLaneDivider().Divide(swarm, 10));
    }

    [Fact]
    public void Plan_NumbersPlatformsAcrossUnitsAndCountsOnlyRoundsWithFireEvents()
    {
        using var h = new TestHost();

        // The engine numbers platforms unit by unit: 0-3 for the four-channel unit, 4-5 for the other.
        var both = PlanPistonDemo(h, 6000, units: [GroundUnit("fu0", 4, 1), GroundUnit("fu1", 2, 2)]).Best;
        // Each unit fires once. Platform 0 is the first of fu0's four channels and platform 4 is
        // the first of fu1's two channels.
        Assert.Equal([0, 4], both.MergedSchedule.Select(e => e.PlatformIndex));

        // Detected this early, the lane's first round has no fire solution; only the second one counts.
        var partial = PlanPistonDemo(h, 6200, units: [GroundUnit("fu0", 4, 1), GroundUnit("fu1", 2, 2)]).Best;
        // Each assignment's RoundsFired must equal the events in the schedule, so a round without
        // a fire solution adds to neither count.
        Assert.Equal(partial.MergedSchedule.Count, partial.Assignments.Sum(a => a.RoundsFired));
    }

    [Fact]
    public void Plan_ExplainsWhyThereIsNoPlan()
    {
        using var h = new TestHost();

        Assert.Equal("无威胁目标", PlanPistonDemo(h, 6000, withThreat: false).Best.Summary);
        var noUnit = PlanPistonDemo(h, 6000, withUnit: false).Best;
        Assert.Equal(("无可用火力单元", 1), (noUnit.Summary, noUnit.ThreatsUnengaged));

        var lateDetection = PlanPistonDemo(h, 2500).Best;
        Assert.Empty(lateDetection.MergedSchedule);
        Assert.StartsWith("无威胁被分配拦截方案。原因: 威胁 default:", lateDetection.Summary);
    }

    [Fact]
    public void PlannerConfig_LoadsTheShippedFileAndRefusesOutOfRangeOrMissingOnes()
    {
        using var h = new TestHost();
        var cfg = PlannerConfig.Load(h.Paths);
        Assert.Equal(AerosolType.ActiveMaterial, cfg.AmmoMatch[PowerType.Jet]);

        var file = Path.Combine(h.Root, "planner_config.json");
        var json = File.ReadAllText(file);
        // The Replace calls match the shipped file's exact text. If its formatting changed,
        // nothing would be replaced, Load would succeed and the assertion would fail.
        File.WriteAllText(file, json.Replace("\"cloudOverlapRatio\": 0.2", "\"cloudOverlapRatio\": 1.0"));
        Assert.Throws<InvalidDataException>(() => PlannerConfig.Load(h.Paths));
        File.WriteAllText(file, json.Replace("\"criticalProbabilityThreshold\": 0.5", "\"criticalProbabilityThreshold\": 1"));
        Assert.Throws<InvalidDataException>(() => PlannerConfig.Load(h.Paths));
        // With the file gone, Load throws rather than falling back to built-in settings.
        File.Delete(file);
        Assert.Throws<FileNotFoundException>(() => PlannerConfig.Load(h.Paths));
    }
}
