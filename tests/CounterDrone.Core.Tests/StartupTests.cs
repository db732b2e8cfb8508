/*
 * Checks how DatabaseManager.OpenMainDb seeds and reseeds the main database from defaults.json.
 * The first open seeds six demo scenarios, and opening again does not duplicate them. A changed
 * defaults version reloads the equipment specs. A changed scenariosVersion in the Meta table
 * replaces every "[Demo]" scenario but keeps user ones. Demos still seed when detection equipment
 * is absent, and startup fails without defaults.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Tests;

public class StartupTests
{
    [Fact]
    public void OpenMainDb_SeedsSixDemoScenariosOnce_WithSceneDronesAndRoutes()
    {
        using var host = new TestHost();

        // A page size of 100 keeps all demos on one page, so Items can be checked in full.
        var demos = host.Scenarios.SearchScenarios("Demo", "", "", 1, 100);
        Assert.Equal(6, demos.TotalCount);
        foreach (var s in demos.Items)
        {
            var detail = host.Scenarios.GetScenarioDetail(s.Id)!;
            Assert.Equal(s.Id, detail.Scene.ScenarioId);
            Assert.Single(detail.Drones);
            Assert.True(detail.WaypointGroups["default"].Count >= 2);
            // Every seeded demo is stored with its current step at 5.
            Assert.Equal(5, detail.Info.CurrentStep);
        }

        // A second manager opening the same database must find the six demos already there and add
        // no copies.
        using var again = new DatabaseManager(host.Paths).OpenMainDb();
        Assert.Equal(6, again.Table<Scenario>().Count());
    }

    [Fact]
    public void OpenMainDb_ReloadsDefaultsWhenTheirVersionChanges()
    {
        using var host = new TestHost();
        var file = Path.Combine(host.Root, "defaults.json");
        // Bumping the version from "1" to "2" makes the next open reload the defaults. The renamed
        // drone shows that the reload overwrote the stored spec.
        var json = File.ReadAllText(file).Replace("\"version\": \"1\"", "\"version\": \"2\"")
            .Replace("活塞固定翼巡飞弹", "改名后的巡飞弹");
        File.WriteAllText(file, json);

        using var db = new DatabaseManager(host.Paths).OpenMainDb();

        Assert.Equal("改名后的巡飞弹", db.Find<DroneSpec>("shahed").Name);
        // A specs reload leaves the scenario count at six, with no second set of demos.
        Assert.Equal(6, db.Table<Scenario>().Count());
    }

    [Fact]
    public void OpenMainDb_ReseedReplacesEveryDemoAndKeepsUserScenarios()
    {
        using var host = new TestHost();
        // One hundred stale "[Demo]" copies and one user scenario without the prefix are added.
        // Setting scenariosVersion to "4" makes the next open reseed.
        for (int i = 0; i < 100; i++) host.Scenarios.CreateScenario($"[Demo] 旧副本 {i}", "");
        var user = host.Scenarios.CreateScenario("Demo 用户想定", "");
        host.Db.Execute("UPDATE Meta SET Value = ? WHERE Key = ?", "4", "scenariosVersion");

        using var db = new DatabaseManager(host.Paths).OpenMainDb();

        Assert.NotNull(db.Find<Scenario>(user.Id));
        // Exactly six "[Demo]" scenarios remain, so all hundred stale copies were removed and not
        // just kept alongside the fresh demos.
        Assert.Equal(6, db.Table<Scenario>().Count(s => s.Name.StartsWith("[Demo]")));
    }

    [Fact]
    public void OpenMainDb_SeedsTheDemosFromDefaultsWithoutDetectionEquipment()
    {
        using var host = new TestHost();
        var file = Path.Combine(host.Root, "defaults.json");
        var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file))!.AsObject();
        json.Remove("detectionEquipment");
        File.WriteAllText(file, json.ToJsonString());
        // Deleting the main database forces a fresh seed from the edited defaults.
        File.Delete(host.Paths.GetMainDbPath());

        using var db = new DatabaseManager(host.Paths).OpenMainDb();

        Assert.Equal(6, db.Table<Scenario>().Count());
        Assert.Equal(0, db.Table<ScenarioUnit>().Count(u => u.EquipmentRole == (int)EquipmentRole.Detection));
    }

    [Fact]
    public void OpenMainDb_RefusesToStartWithoutDefaults()
    {
        using var host = new TestHost();
        File.Delete(Path.Combine(host.Root, "defaults.json"));
        File.Delete(host.Paths.GetMainDbPath());

        // With neither defaults.json nor an existing database, opening throws instead of starting
        // empty.
        Assert.Throws<FileNotFoundException>(() => new DatabaseManager(host.Paths).OpenMainDb());
    }
}
