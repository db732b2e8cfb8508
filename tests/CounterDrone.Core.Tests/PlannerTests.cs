using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Tests;

public class PlannerTests
{
    /// <summary>The piston demo's threat, one ground unit at the origin and a radar of the given range.</summary>
    private static PlannerResult PlanPistonDemo(TestHost h, float radarRange, bool withUnit = true, bool withThreat = true)
    {
        var detail = h.Scenarios.GetScenarioDetail(h.DemoId("活塞拦截"))!;
        var unit = new FireUnit
        {
            Id = "fu0", Type = PlatformType.GroundBased, Position = new Vector3(0, 0, 50), GunCount = 1,
            ChannelsPerGun = 4, TotalMunitions = 4, AmmoTypes = [AerosolType.InertGas], MuzzleVelocity = 200,
        };
        var wave = new DroneWave
        {
            WaveId = "default", Profile = h.Db.Find<DroneSpec>("shahed"), Quantity = 1,
            Route = detail.Routes[0], Waypoints = detail.WaypointGroups["default"],
        };
        var radar = new DetectionSource { Position = new Vector3(0, 0, 50), RadarRange = radarRange, Accuracy = 30 };
        return h.Planner().Plan(withUnit ? [unit] : [], withThreat ? [wave] : [], detail.Scene, [radar]);
    }

    [Fact]
    public void Plan_GivesAScheduleAndACriticalPlan()
    {
        using var h = new TestHost();
        var result = PlanPistonDemo(h, 6000);

        Assert.Equal(1, result.Best.ThreatsEngaged);
        Assert.NotEmpty(result.Best.MergedSchedule);
        Assert.All(result.Best.MergedSchedule, e => Assert.InRange(e.FlightDuration, 0.1f, 60f));
        Assert.Equal(result.Best.MergedSchedule.OrderBy(e => e.FireTime), result.Best.MergedSchedule);
        Assert.NotEmpty(result.Critical.MergedSchedule);
        Assert.True(result.Critical.MergedSchedule.Count <= result.Best.MergedSchedule.Count);
        Assert.StartsWith("分配 1 个威胁", result.Best.Summary);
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
        File.WriteAllText(file, json.Replace("\"cloudOverlapRatio\": 0.2", "\"cloudOverlapRatio\": 1.0"));
        Assert.Throws<InvalidDataException>(() => PlannerConfig.Load(h.Paths));
        File.WriteAllText(file, json.Replace("\"criticalProbabilityThreshold\": 0.5", "\"criticalProbabilityThreshold\": 1"));
        Assert.Throws<InvalidDataException>(() => PlannerConfig.Load(h.Paths));
        File.Delete(file);
        Assert.Throws<FileNotFoundException>(() => PlannerConfig.Load(h.Paths));
    }
}
