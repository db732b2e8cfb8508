/*
 * Opens the SQLite connections for the main database and for per-scenario frame databases, with
 * file locations taken from the injected path provider. Opening the main database runs three steps
 * in a fixed order: it drops retired tables and creates current tables and indexes, then reseeds
 * reference data from defaults.json, then seeds default scenarios. Both seeding steps use rows in
 * the MetaEntry table as version markers, so each step runs again only when its marker differs.
 * Frame databases are separate files, one per scenario id, which can be opened with their table
 * and index or deleted.
 */
using CounterDrone.Core.Models;
using CounterDrone.Core.Repository;
using CounterDrone.Core.Services;
using SQLite;
using System.IO;
using System.Linq;

namespace CounterDrone.Core;

/// <summary>
/// 数据库管理器（§3.6 初始化流程）
/// </summary>
public class DatabaseManager
{
    private readonly IPathProvider _paths;

    public DatabaseManager(IPathProvider paths)
    {
        _paths = paths;
    }

    /// <summary>主 + meta 数据库的 SQLite 连接</summary>
    public SQLiteConnection OpenMainDb()
    {
        // With storeDateTimeAsTicks set, DateTime columns are stored as tick counts, so every
        // connection to the same file must use the same setting.
        var db = new SQLiteConnection(_paths.GetMainDbPath(), storeDateTimeAsTicks: true);
        try
        {
            // Tables must exist before seeding, and SeedDefaultData creates the MetaEntry table
            // that SeedDefaultScenarios then reads, so these calls cannot be reordered.
            CreateMainTables(db);
            SeedDefaultData(db);
            SeedDefaultScenarios(db);
        }
        catch
        {
            // A failed start releases the file before the error goes on to the host.
            db.Dispose();
            throw;
        }
        return db;
    }

    /// <summary>单想定条目库（§3.1）</summary>
    public SQLiteConnection OpenFrameDb(string scenarioId)
    {
        // The file name is the scenario id plus ".db", so scenario "s1" maps to s1.db inside the
        // frames directory.
        var dbPath = Path.Combine(_paths.GetFramesDir(), $"{scenarioId}.db");
        var db = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);
        db.CreateTable<SimFrameRecord>();
        // This is a composite, non-unique index on ScenarioId and FrameIndex, used for lookups by
        // scenario and frame.
        db.CreateIndex("SimFrameRecord", new[] { nameof(SimFrameRecord.ScenarioId), nameof(SimFrameRecord.FrameIndex) });
        return db;
    }

    /// <summary>删除单想定条目库（用于重新计算导致幂等丢失的场景）</summary>
    public void DeleteFrameDb(string scenarioId)
    {
        var dbPath = Path.Combine(_paths.GetFramesDir(), $"{scenarioId}.db");
        // A missing file is a no-op, so deleting twice is harmless.
        if (File.Exists(dbPath))
        {
            File.Delete(dbPath);
        }
    }

    private void SeedDefaultData(SQLiteConnection db)
    {
        db.CreateTable<MetaEntry>();
        var defaults = DefaultData.Load(_paths);
        // The stored version is null when no marker row exists yet, which never equals the file's
        // version.
        var currentVersion = db.Table<MetaEntry>().FirstOrDefault(m => m.Key == "defaultsVersion")?.Value;
        // Seeding is skipped only when both versions match and ammunition rows exist; for example,
        // stored "3" and file "3" with 12 ammunition rows returns, but file "4" or an emptied
        // table reseeds.
        if (currentVersion == defaults.Version && db.Table<AmmunitionSpec>().Count() > 0)
        {
            return;
        }

        // InsertOrReplace overwrites rows by primary key, so rows missing from defaults.json are
        // never deleted by reseeding.
        foreach (var ammo in defaults.Ammunition)
        {
            db.InsertOrReplace(ammo);
        }

        foreach (var fireUnit in defaults.FireUnits)
        {
            db.InsertOrReplace(fireUnit);
        }

        foreach (var platform in defaults.LaunchPlatforms)
        {
            db.InsertOrReplace(platform);
        }

        foreach (var drone in defaults.Drones)
        {
            db.InsertOrReplace(drone);
        }

        foreach (var sensor in defaults.Sensors)
        {
            db.InsertOrReplace(sensor);
        }

        foreach (var env in defaults.Environments)
        {
            db.InsertOrReplace(env);
        }

        foreach (var formation in defaults.Formations)
        {
            db.InsertOrReplace(formation);
        }

        foreach (var route in defaults.Routes)
        {
            // The waypoint list is written into WaypointsJson as JSON text before the row is
            // stored.
            route.WaypointsJson = System.Text.Json.JsonSerializer.Serialize(route.Waypoints);
            db.InsertOrReplace(route);
        }

        // The marker is written last, so if an insert throws, the old version stays and the next
        // start reseeds.
        db.InsertOrReplace(new MetaEntry { Key = "defaultsVersion", Value = defaults.Version });
    }

    private void SeedDefaultScenarios(SQLiteConnection db)
    {
        var current = db.Table<MetaEntry>().FirstOrDefault(m => m.Key == "scenariosVersion")?.Value;
        // Scenario seeding runs at most once for each value of this marker; changing the constant
        // makes every existing database seed the scenarios again.
        if (current == "5") return;

        var dataDef = DefaultData.Load(_paths);
        // Every repository shares this one connection, so seeded scenarios land in the main
        // database.
        var scenarioSvc = new ScenarioService(
            new ScenarioRepository(db), new CombatSceneRepository(db), new ControlZoneRepository(db),
            new ScenarioDroneRepository(db), new ScenarioUnitRepository(db), new CloudDispersalRepository(db),
            new RoutePlanRepository(db), new WaypointRepository(db));

        DefaultScenarios.Seed(scenarioSvc, dataDef);
        db.InsertOrReplace(new MetaEntry { Key = "scenariosVersion", Value = "5" });
    }

    private void CreateMainTables(SQLiteConnection db)
    {
        // 移除已废弃的表
        db.Execute("DROP TABLE IF EXISTS SimTask");
        // Each drop runs on every open, and IF EXISTS keeps it from failing once the table is
        // gone.
        db.Execute("DROP TABLE IF EXISTS TargetConfig");
        db.Execute("DROP TABLE IF EXISTS DroneProfile");
        db.Execute("DROP TABLE IF EXISTS EquipmentDeployment");
        db.Execute("DROP TABLE IF EXISTS SimulationReport");

        db.CreateTable<ModelInfo>();
        db.CreateTable<AmmunitionSpec>();
        db.CreateTable<Scenario>();
        db.CreateTable<CombatScene>();
        db.CreateTable<ControlZone>();
        db.CreateTable<ScenarioDrone>();
        db.CreateTable<ScenarioUnit>();
        db.CreateTable<CloudDispersal>();
        db.CreateTable<RoutePlan>();
        // The unique flag allows one route plan per wave in each scenario; inserting a second one
        // throws.
        db.CreateIndex("RoutePlan", new[] { nameof(RoutePlan.ScenarioId), nameof(RoutePlan.WaveId) }, true);
        db.CreateTable<Waypoint>();
        // SimulationReport is dropped above and recreated here, so it is empty after every
        // OpenMainDb call.
        db.CreateTable<SimulationReport>();
        db.CreateTable<FireUnitSpec>();
        db.CreateTable<LaunchPlatformSpec>();
        db.CreateTable<DroneSpec>();
        db.CreateTable<SensorSpec>();
        db.CreateTable<EnvironmentSpec>();
        db.CreateTable<FormationTemplate>();
        db.CreateTable<RouteTemplate>();

        db.CreateIndex("Scenario", nameof(Scenario.ScenarioNumber));
        db.CreateIndex("ControlZone", nameof(ControlZone.ScenarioId));
        db.CreateIndex("ScenarioDrone", nameof(ScenarioDrone.ScenarioId));
        db.CreateIndex("ScenarioUnit", nameof(ScenarioUnit.ScenarioId));
        db.CreateIndex("Waypoint", nameof(Waypoint.ScenarioId));
        db.CreateIndex("SimulationReport", nameof(SimulationReport.ScenarioId));
    }
}
