/*
 * Builds the real path provider, main database and scenario service on a throwaway temp folder so
 * tests can find demo scenarios and run simulations against them. All repositories share the one
 * connection opened in the constructor. Each Engine call builds a new engine with its own planner.
 * Dispose closes that connection before removing the folder.
 */
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Repository;
using CounterDrone.Core.Services;
using CounterDrone.Core.Simulation;
using SQLite;

namespace CounterDrone.Core.Tests;

/// <summary>
/// A host as the front end builds it: TestPathProvider on a fresh temporary folder, the main
/// database, the services and, per run, a SimulationEngine.
/// </summary>
public sealed class TestHost : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each host gets its own folder and
    /// database.
    /// </summary>
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "cd-tests-" + Guid.NewGuid().ToString("N"));
    public TestPathProvider Paths { get; }
    public DatabaseManager DbManager { get; }
    public SQLiteConnection Db { get; }
    public ScenarioService Scenarios { get; }

    public TestHost()
    {
        Paths = new TestPathProvider(Root);
        DbManager = new DatabaseManager(Paths);
        Db = DbManager.OpenMainDb();
        Scenarios = new ScenarioService(
            new ScenarioRepository(Db), new CombatSceneRepository(Db), new ControlZoneRepository(Db),
            new ScenarioDroneRepository(Db), new ScenarioUnitRepository(Db), new CloudDispersalRepository(Db),
            new RoutePlanRepository(Db), new WaypointRepository(Db));
    }

    /// <summary>
    /// Single throws unless exactly one scenario on the first page of ten matches, so the fragment
    /// must be unique.
    /// </summary>
    public string DemoId(string nameFragment)
        => Scenarios.SearchScenarios(nameFragment, "", "", 1, 10).Items.Single().Id;

    public DefensePlanner Planner()
        => new(new AmmunitionSpecRepository(Db).GetAll(), PlannerConfig.Load(Paths));

    public SimulationEngine Engine()
        => new(Scenarios, new FrameDataStore(DbManager), AlgorithmFactory.Create<IDamageModel>(), Paths, Planner());

    /// <summary>Initialise, tick at the scenario's rate until the run leaves Running, then stop.</summary>
    public SimulationEngine Run(string scenarioId)
    {
        var engine = Engine();
        engine.Initialize(scenarioId);
        // A TickRate of 20 gives a step of 0.05 seconds.
        var dt = 1f / Scenarios.GetScenarioDetail(scenarioId)!.Info.TickRate;
        // The 100,000-tick cap stops a run that never leaves Running from looping forever. The
        // assert below then fails instead.
        for (int i = 0; i < 100_000 && engine.State == SimulationState.Running; i++)
            engine.Tick(dt);
        Assert.Equal(SimulationState.Completed, engine.State);
        engine.Stop();
        return engine;
    }

    public void Dispose()
    {
        // The connection is closed first so the database file is released before its folder is
        // removed. An IOException is swallowed so a failed cleanup does not fail the test.
        Db.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
