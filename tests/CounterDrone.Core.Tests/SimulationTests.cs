/*
 * Checks the simulation engine. Each seeded demo is run to its end through TestHost.Run, and its
 * event log is checked against the outcome its name states. Frame recording into the per-scenario
 * frame database is checked, along with pause, resume, stop and time scale on an engine ticked by
 * hand. Platform cooldown and munition flight are checked directly on the entities, without a
 * host.
 */
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;
using CounterDrone.Core.Simulation;

namespace CounterDrone.Core.Tests;

public class SimulationTests
{
    [Theory]
    [InlineData("无防御-无人机抵达目标")]
    [InlineData("管控区域侵入")]
    [InlineData("活塞拦截-西风5ms")]
    [InlineData("喷气式拦截-活性材料")]
    [InlineData("空基拦截-东风5ms")]
    [InlineData("3架空基编队拦截")]
    public void EachDemoScenario_EndsAsItsNameSays(string demo)
    {
        using var h = new TestHost();
        var engine = h.Run(h.DemoId(demo));
        int Count(SimEventType t) => engine.Events.Count(e => e.Type == t);

        // Every demo, whatever its outcome, must log exactly one end event.
        Assert.Equal(1, Count(SimEventType.SimulationEnd));
        switch (demo)
        {
            case "无防御-无人机抵达目标":
                Assert.Equal(1, Count(SimEventType.DroneReachedTarget));
                Assert.Equal(0, Count(SimEventType.MunitionLaunched));
                break;
            case "管控区域侵入":
                Assert.True(Count(SimEventType.ZoneIntruded) > 0);
                Assert.Equal(DroneStatus.ZoneIntruded, Assert.Single(engine.Drones).Status);
                break;
            case "3架空基编队拦截":
                // The three formation drones start at three different heights, which are the PosZ
                // values of their first waypoints.
                Assert.Equal(3, engine.Drones.Select(d => d.Route[0].PosZ).Distinct().Count());
                // At least one drone must be destroyed, not necessarily all three.
                Assert.True(Count(SimEventType.DroneDestroyed) >= 1);
                break;
            // The remaining demos are the single-drone interceptions, which must detect, launch,
            // form a cloud and destroy the drone before it arrives.
            default:
                Assert.True(Count(SimEventType.TargetDetected) > 0);
                Assert.True(Count(SimEventType.MunitionLaunched) > 0);
                Assert.True(Count(SimEventType.CloudGenerated) > 0);
                Assert.Equal(1, Count(SimEventType.DroneDestroyed));
                Assert.Equal(0, Count(SimEventType.DroneReachedTarget));
                break;
        }
    }

    [Fact]
    public void FrameRecording_WritesTheRunAndASecondRunReplacesIt()
    {
        using var h = new TestHost();
        var id = h.DemoId("管控区域侵入");
        int Frames()
        {
            // Each count opens and disposes its own connection, so the next run can write to the
            // frame database.
            using var db = h.DbManager.OpenFrameDb(id);
            return db.Table<SimFrameRecord>().Count();
        }

        var first = h.Run(id);
        int firstCount = Frames();
        var second = h.Run(id);

        using var frames = h.DbManager.OpenFrameDb(id);
        var rows = frames.Table<SimFrameRecord>().ToList();
        Assert.True(firstCount > 0);
        // The second run's row count equals the first's, so the second run replaced the recorded
        // frames instead of adding to them.
        Assert.Equal(firstCount, rows.Count);
        Assert.Equal(second.FrameIndex, rows.Max(r => r.FrameIndex));
        // Each (frame, entity) pair appears only once.
        Assert.Equal(rows.Count, rows.Select(r => (r.FrameIndex, r.EntityId)).Distinct().Count());
        // Drone rows keep their state as JSON that includes an "Hp" field.
        Assert.Contains(rows, r => r.EntityType == (int)EntityType.Drone && r.StateData.Contains("\"Hp\""));
    }

    [Fact]
    public void PauseResumeStopAndTimeScale_BehaveAsTheEngineSays()
    {
        using var h = new TestHost();
        var engine = h.Engine();
        engine.Initialize(h.DemoId("无防御"));

        engine.TimeScale = 2f;
        engine.Tick(0.05f);
        // A time scale of 2 turns 0.05 s of real time into 0.1 s of simulation time, checked to 4
        // decimal places.
        Assert.Equal(0.1f, engine.SimulationTime, 4);

        engine.Pause();
        var paused = engine.Tick(0.05f);
        Assert.Equal(SimulationState.Paused, paused.State);
        // A paused tick reports no new events and does not advance the clock.
        Assert.Null(paused.NewEvents);
        Assert.Equal(0.1f, engine.SimulationTime, 4);

        engine.Resume();
        Assert.Equal(SimulationState.Running, engine.Tick(0.05f).State);
        // The frame index is 2, not 3, because the paused tick did not count as a frame.
        Assert.Equal(2, engine.FrameIndex);

        engine.Stop();
        // Resume after Stop does not restart the engine. The tick still reports Stopped and the
        // frame index stays at 2.
        engine.Resume();
        Assert.Equal(SimulationState.Stopped, engine.Tick(0.05f).State);
        Assert.Equal(2, engine.FrameIndex);
    }

    [Fact]
    public void Initialize_RefusesAnUnknownScenario()
    {
        using var h = new TestHost();
        Assert.Throws<InvalidOperationException>(() => h.Engine().Initialize("no-such-id"));
    }

    [Fact]
    public void PlatformsCoolDownAfterReleaseAndMunitionsLandOnTheirAimPoint()
    {
        var platform = new PlatformEntity("plat_1", new LaunchPlatformSpec { Cooldown = 1 }, new ScenarioUnit { AerosolType = 1 });
        platform.Release();
        Assert.False(platform.Ready);
        // With a 1 s cooldown, 0.6 s is not enough. The second 0.6 s brings the total to 1.2 s and
        // the platform is ready again.
        platform.Update(0.6f);
        Assert.False(platform.Ready);
        platform.Update(0.6f);
        Assert.True(platform.Ready);

        float angle = Kinematics.CalculateLaunchAngle(1000, 150, 0);
        float flight = Kinematics.ParabolicTimeOfFlight(1000, angle, 150);
        // The shell starts at time 10 with a 1000 m aim point and speed 150, using the solved
        // angle and flight time, so it should land at 10 + flight.
        var shell = new MunitionEntity("mun_1", PlatformType.GroundBased, AerosolType.InertGas, 0, 0, 0, 0, 0, 1000,
            150, 0, 10, angle, flight);
        shell.Update(flight / 2);
        // Half the flight time puts the shell at 500 of the 1000, checked to within 0.5.
        Assert.Equal(500f, shell.PosZ, 0);
        Assert.False(shell.HasArrived);
        // Advancing a further full flight time overshoots, yet the shell stops on the aim point at
        // 1000 and records its arrival as 10 + flight.
        shell.Update(flight);
        Assert.Equal((true, 10 + flight, 1000f), (shell.HasArrived, shell.ArrivalTime, shell.PosZ));
    }
}
