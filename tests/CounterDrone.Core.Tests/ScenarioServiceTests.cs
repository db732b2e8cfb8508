/*
 * Checks ScenarioService against the host's seeded database. It covers creating, updating,
 * searching, paging and deleting scenarios, and saving each part of a scenario's configuration.
 * Each part is read back through GetScenarioDetail and the per-part getters. The Save methods
 * replace what was stored before, while the Add, Update and Delete methods act on single rows.
 * DeleteScenario is shown removing every part along with the scenario.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Tests;

public class ScenarioServiceTests
{
    [Fact]
    public void ScenarioLibrary_CreatesUpdatesSearchesAndDeletes()
    {
        using var h = new TestHost();
        var s = h.Scenarios;

        // An empty number makes the service generate one, which must differ between scenarios and
        // not be blank.
        var a = s.CreateScenario("拦截想定 A", "");
        var b = s.CreateScenario("拦截想定 B", "");
        var c = s.CreateScenario("其他想定", "N-001");
        Assert.NotEqual(a.ScenarioNumber, b.ScenarioNumber);
        Assert.False(string.IsNullOrWhiteSpace(a.ScenarioNumber));
        Assert.Equal("N-001", c.ScenarioNumber);

        a.Description = "改";
        s.UpdateScenario(a);
        Assert.Equal("改", s.GetScenarioDetail(a.Id)!.Info.Description);

        Assert.Equal(2, s.SearchScenarios("拦截想定", "", "", 1, 10).TotalCount);
        Assert.Single(s.SearchScenarios("N-001", "", "", 1, 10).Items);
        // Nine matches means the six seeded demos plus the three scenarios created here, all made
        // within the last day. The start date is given as yyyy-MM-dd.
        Assert.Equal(9, s.SearchScenarios("", DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"), "", 1, 10).TotalCount);
        Assert.Equal(0, s.SearchScenarios("", "2000-01-01", "2000-12-31", 1, 10).TotalCount);

        s.DeleteScenario(b.Id);
        Assert.Null(s.GetScenarioDetail(b.Id));
        Assert.Single(s.SearchScenarios("拦截想定", "", "", 1, 10).Items);
    }

    [Fact]
    public void CreateScenario_RefusesADuplicateGivenNumber()
    {
        using var h = new TestHost();
        h.Scenarios.CreateScenario("一", "N-1");
        // The database rejects the second scenario with the same given number. ThrowsAny also
        // accepts subclasses of SQLiteException.
        Assert.ThrowsAny<SQLite.SQLiteException>(() => h.Scenarios.CreateScenario("二", "N-1"));
    }

    [Fact]
    public void SearchScenarios_PagesNewestFirstAndCountsAllMatches()
    {
        using var h = new TestHost();
        var page1 = h.Scenarios.SearchScenarios("Demo", "", "", 1, 4);
        var page2 = h.Scenarios.SearchScenarios("Demo", "", "", 2, 4);

        // Six demos with a page size of 4 make two pages, holding 4 and 2 items.
        Assert.Equal(6, page1.TotalCount);
        Assert.Equal(2, page1.TotalPages);
        Assert.Equal(4, page1.Items.Count);
        Assert.Equal(2, page2.Items.Count);
        Assert.Empty(page1.Items.Select(x => x.Id).Intersect(page2.Items.Select(x => x.Id)));
        // CreatedAt is text compared ordinally, so the last item of page 1 being no older than the
        // first of page 2 shows newest-first order across pages.
        Assert.True(string.CompareOrdinal(page1.Items[^1].CreatedAt, page2.Items[0].CreatedAt) >= 0);
    }

    [Fact]
    public void ScenarioConfiguration_SavesEachPartAndDetailReturnsThem()
    {
        using var h = new TestHost();
        var s = h.Scenarios;
        var id = s.CreateScenario("配置", "").Id;

        s.SaveScene(id, new CombatScene { WindSpeed = 7 });
        // The second SaveScene replaces the first, so wind speed reads 3.
        s.SaveScene(id, new CombatScene { WindSpeed = 3 });
        s.SaveControlZones(id, [new ControlZone { Name = "甲" }, new ControlZone { Name = "乙" }]);
        // This relies on GetControlZones returning zones in saved order, so the first one, "甲", is
        // deleted and "乙" remains.
        s.DeleteControlZone(s.GetControlZones(id)[0].Id);

        var wave1 = s.SaveScenarioDrone(id, new ScenarioDrone { DroneSpecId = "shahed", WaveId = "w1", Quantity = 2 });
        // Saving again with the same wave id replaces that wave, so w1 ends as a single row with
        // quantity 4.
        s.SaveScenarioDrone(id, new ScenarioDrone { DroneSpecId = "shahed", WaveId = "w1", Quantity = 4 });
        // AddScenarioDrone returns the stored row with its Id, so UpdateScenarioDrone can write
        // the changed quantity back.
        var wave2 = s.AddScenarioDrone(id, new ScenarioDrone { DroneSpecId = "electric-scout", WaveId = "w2" });
        wave2.Quantity = 5;
        s.UpdateScenarioDrone(wave2);
        var wave3 = s.AddScenarioDrone(id, new ScenarioDrone { WaveId = "w3" });
        s.DeleteScenarioDrone(wave3.Id);

        s.SaveDeployment(id, [new ScenarioUnit { LaunchPlatformSpecId = "ground-light" }]);
        // The second SaveDeployment replaces the list from the first.
        s.SaveDeployment(id, [new ScenarioUnit { LaunchPlatformSpecId = "ground-standard" }]);
        var extra = s.AddDeploymentUnit(id, new ScenarioUnit { LaunchPlatformSpecId = "air-standard" });
        extra.Quantity = 3;
        s.UpdateDeploymentUnit(extra);
        // This radar is passed with the launch-platform role, yet it still comes back from
        // GetDetections.
        s.AddDetection(id, new ScenarioUnit { SensorSpecId = "radar-sr", EquipmentRole = (int)EquipmentRole.LaunchPlatform });
        s.AddDetection(id, new ScenarioUnit { SensorSpecId = "eo-station" });
        s.DeleteDetection(s.GetDetections(id).Single(u => u.SensorSpecId == "eo-station").Id);

        s.SaveCloudDispersal(id, new CloudDispersal { DisperseHeight = 100 });
        s.SaveCloudDispersal(id, new CloudDispersal { DisperseHeight = 400 });
        s.UpdateStep(id, 3);

        var d = s.GetScenarioDetail(id)!;
        Assert.Equal(3, d.Scene.WindSpeed);
        Assert.Equal("乙", Assert.Single(d.ControlZones).Name);
        // The waves are sorted by id first, because the order of the detail's drone list is not
        // part of what is checked.
        Assert.Equal(new[] { ("w1", 4), ("w2", 5) }, d.Drones.Select(x => (x.WaveId, x.Quantity)).OrderBy(x => x.WaveId));
        Assert.Equal(3, d.Units.Count);
        Assert.Equal(3, d.Units.Single(u => u.Id == extra.Id).Quantity);
        Assert.Equal("radar-sr", Assert.Single(s.GetDetections(id)).SensorSpecId);
        Assert.Equal(400, d.Cloud.DisperseHeight);
        Assert.Equal(3, d.Info.CurrentStep);

        // Deleting the cloud settings leaves GetCloudDispersal returning null, not an empty
        // object.
        s.DeleteCloudDispersal(id);
        Assert.Null(s.GetCloudDispersal(id));
    }

    [Fact]
    public void SaveRoute_KeepsOneRoutePerWaveAndReplacesItsWaypointsInOrder()
    {
        using var h = new TestHost();
        var s = h.Scenarios;
        var id = s.CreateScenario("航路", "").Id;
        // A local factory builds waypoints that differ only in PosX.
        Waypoint P(double x) => new() { PosX = x, Speed = 100 };

        s.SaveRoute(id, "w1", new RoutePlan(), [P(1), P(2), P(3)]);
        s.SaveRoute(id, "w2", new RoutePlan(), [P(9), P(8)]);
        // Saving w1 again replaces both its route settings and its waypoints.
        s.SaveRoute(id, "w1", new RoutePlan { LateralSpacing = 80 }, [P(30), P(20)]);

        var d = s.GetScenarioDetail(id)!;
        Assert.Equal(2, d.Routes.Count);
        Assert.Equal(80, d.Routes.Single(r => r.WaveId == "w1").LateralSpacing);
        Assert.Equal(new[] { 30d, 20d }, d.WaypointGroups["w1"].Select(w => w.PosX));
        // Order indexes restart at 0 and follow the order of the list passed to SaveRoute.
        Assert.Equal(new[] { 0, 1 }, s.GetWaypointsByWave(id, "w1").Select(w => w.OrderIndex));
        Assert.Equal(new[] { 9d, 8d }, d.WaypointGroups["w2"].Select(w => w.PosX));

        s.DeleteWaypoint(d.WaypointGroups["w2"][0].Id);
        Assert.Single(s.GetWaypointsByWave(id, "w2"));
        s.DeleteRoute(d.Routes.Single(r => r.WaveId == "w2").Id);
        Assert.Single(s.GetRoutes(id));
        // Two waypoints remain, both w1's. Deleting w2's route also removed w2's remaining
        // waypoint.
        Assert.Equal(2, s.GetWaypoints(id).Count);
    }

    [Fact]
    public void DeleteScenario_TakesItsWholeConfigurationWithIt()
    {
        using var h = new TestHost();
        var id = h.DemoId("活塞拦截");

        h.Scenarios.DeleteScenario(id);

        Assert.Null(h.Scenarios.GetScenarioDetail(id));
        Assert.Null(h.Scenarios.GetScene(id));
        Assert.Null(h.Scenarios.GetCloudDispersal(id));
        Assert.Empty(h.Scenarios.GetScenarioDrones(id));
        Assert.Empty(h.Scenarios.GetDeploymentUnits(id));
        Assert.Empty(h.Scenarios.GetRoutes(id));
        Assert.Empty(h.Scenarios.GetWaypoints(id));
        // Five of the six seeded demos remain after one is deleted.
        Assert.Equal(5, h.Scenarios.SearchScenarios("Demo", "", "", 1, 10).TotalCount);
    }

    [Fact]
    public void GetEnums_ListsEveryEnumWithValueNameAndChineseName()
    {
        using var h = new TestHost();
        var e = h.Scenarios.GetEnums();

        // Reflection reads every EnumMetadata property and casts it to List<EnumItem>, so a
        // property of any other type would fail the cast.
        var lists = typeof(Services.EnumMetadata).GetProperties().Select(p => (List<Services.EnumItem>)p.GetValue(e)!);
        Assert.All(lists, l => Assert.All(l, i => Assert.False(string.IsNullOrEmpty(i.ChineseName))));
        Assert.Equal(8, e.WindDirection.Count);
        var jet = e.PowerType.Single(i => i.Name == "Jet");
        Assert.Equal(((int)PowerType.Jet, "喷吸气式"), (jet.Value, jet.ChineseName));
        Assert.Equal("蜂群", e.FormationMode.Single(i => i.Value == (int)FormationMode.Swarm).ChineseName);
        // The entity type list has one item for each value of the enum.
        Assert.Equal(Enum.GetValues<EntityType>().Length, e.EntityType.Count);
    }
}
