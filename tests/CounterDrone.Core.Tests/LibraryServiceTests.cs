/*
 * Round-trip tests for the spec data service and the model service on a TestHost database. A
 * generic helper drives list, get, save twice and delete for each of seven spec types, using ids
 * the host seeds. The model tests cover import from a file, adding without a file, update, delete,
 * and the argument checks that reject bad input without storing anything.
 */
using CounterDrone.Core.Models;
using CounterDrone.Core.Repository;
using CounterDrone.Core.Services;

namespace CounterDrone.Core.Tests;

public class LibraryServiceTests
{
    /// <summary>
    /// Builds the DataService over seven repositories sharing the host's connection.
    /// </summary>
    private static DataService Data(TestHost h) => new(
        new AmmunitionSpecRepository(h.Db), new FireUnitSpecRepository(h.Db), new DroneSpecRepository(h.Db),
        new SensorSpecRepository(h.Db), new EnvironmentSpecRepository(h.Db), new FormationTemplateRepository(h.Db),
        new RouteTemplateRepository(h.Db));

    /// <summary>List holds the seeded row; save inserts, saves again in place, then delete removes.</summary>
    private static void Crud<T>(Func<List<T>> all, Func<string, T?> get, Action<T> save, Action<string> delete,
        string seededId, T fresh, string freshId, Action<T> edit, Func<T, string> name) where T : class
    {
        Assert.NotNull(get(seededId));
        Assert.Null(get(freshId));
        int count = all().Count;
        // Saving, editing, then saving the same object again must add exactly one row and keep the
        // edit, so the second save has to update rather than insert.
        save(fresh);
        edit(fresh);
        save(fresh);
        Assert.Equal(count + 1, all().Count);
        Assert.Equal("edited", name(get(freshId)!));
        delete(freshId);
        Assert.Null(get(freshId));
        Assert.Equal(count, all().Count);
    }

    [Fact]
    public void DataService_ListsGetsSavesAndDeletesEverySpecType()
    {
        using var h = new TestHost();
        var d = Data(h);

        // Each seeded id must already exist in the host database; each fresh id must not.
        Crud(d.GetAllAmmo, d.GetAmmo, d.SaveAmmo, d.DeleteAmmo, "ammo-inert-gas",
            new AmmunitionSpec { Id = "a1" }, "a1", x => x.Name = "edited", x => x.Name);
        Crud(d.GetAllFireUnits, d.GetFireUnit, d.SaveFireUnit, d.DeleteFireUnit, "ground-light",
            new FireUnitSpec { Id = "f1" }, "f1", x => x.Name = "edited", x => x.Name);
        Crud(d.GetAllDrones, d.GetDrone, d.SaveDrone, d.DeleteDrone, "shahed",
            new DroneSpec { Id = "d1" }, "d1", x => x.Name = "edited", x => x.Name);
        Crud(d.GetAllSensors, d.GetSensor, d.SaveSensor, d.DeleteSensor, "radar-sr",
            new SensorSpec { Id = "s1" }, "s1", x => x.Name = "edited", x => x.Name);
        Crud(d.GetAllEnvironments, d.GetEnvironment, d.SaveEnvironment, d.DeleteEnvironment, "sunny-calm",
            new EnvironmentSpec { Id = "e1" }, "e1", x => x.Name = "edited", x => x.Name);
        Crud(d.GetAllFormations, d.GetFormation, d.SaveFormation, d.DeleteFormation, "line-3",
            new FormationTemplate { Id = "t1" }, "t1", x => x.Name = "edited", x => x.Name);
        Crud(d.GetAllRoutes, d.GetRoute, d.SaveRoute, d.DeleteRoute, "3km-h300",
            new RouteTemplate { Id = "r1" }, "r1", x => x.Name = "edited", x => x.Name);
    }

    [Fact]
    public void ModelService_ImportsChecksAddsUpdatesListsAndDeletes()
    {
        using var h = new TestHost();
        var models = new ModelService(new ModelRepository(h.Db), h.Paths);
        var file = Path.Combine(h.Root, "drone.GLB");
        // A 2 × 1024 × 1024 byte file must report FileSize 2.0, that is, size in mebibytes; the
        // upper-case .GLB extension is accepted.
        File.WriteAllBytes(file, new byte[2 * 1024 * 1024]);

        var imported = models.ImportModel(file, "无人机模型", (int)EntityType.Drone, "desc");
        Assert.Equal(2.0, models.GetModel(imported.Id)!.FileSize);

        var added = models.AddModel(new ModelInfo { Name = "平台模型", EntityType = (int)EntityType.Platform });
        added.Description = "更新";
        models.UpdateModel(added);
        Assert.Equal("更新", models.GetModel(added.Id)!.Description);
        Assert.Equal(2, models.GetAllModels().Count);

        models.DeleteModel(imported.Id);
        Assert.Null(models.GetModel(imported.Id));
        Assert.Single(models.GetAllModels());
    }

    [Fact]
    public void ModelService_RefusesOtherFormatsBlankNamesAndUnknownIds()
    {
        using var h = new TestHost();
        var models = new ModelService(new ModelRepository(h.Db), h.Paths);
        var txt = Path.Combine(h.Root, "model.txt");
        File.WriteAllText(txt, "x");

        // Each call must throw ArgumentException: a .txt file, a blank name even with a .obj path
        // never written, an empty name, and an update for an id not stored. Afterwards nothing may
        // be stored.
        Assert.Throws<ArgumentException>(() => models.ImportModel(txt, "模型"));
        Assert.Throws<ArgumentException>(() => models.ImportModel(Path.Combine(h.Root, "a.obj"), " "));
        Assert.Throws<ArgumentException>(() => models.AddModel(new ModelInfo { Name = "" }));
        Assert.Throws<ArgumentException>(() => models.UpdateModel(new ModelInfo { Name = "x" }));
        Assert.Empty(models.GetAllModels());
    }
}
