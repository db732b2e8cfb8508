// 以宿主的方式驱动 CounterDrone.Core：建库 → 服务 → 逐个演示想定仿真到结束 → 生成报告 → 导出 PDF。
using CounterDrone.Core;
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;
using CounterDrone.Core.Repository;
using CounterDrone.Core.Services;
using CounterDrone.Core.Simulation;

// Runs every demo scenario end to end on one main database under a root folder, taken from the
// first argument or else a temp folder. It wires the scenario service and report service to that
// database. Each matching scenario gets a fresh simulation engine, which is ticked until it stops
// running. A report is then built from the engine's events and final state and exported as PDF
// under root/reports. Last, a line with per-type event counts is printed.
var root = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "counterdrone-demo");
var paths = new TestPathProvider(root);
var dbManager = new DatabaseManager(paths);
var db = dbManager.OpenMainDb();

var scenarios = new ScenarioService(
    new ScenarioRepository(db), new CombatSceneRepository(db), new ControlZoneRepository(db),
    new ScenarioDroneRepository(db), new ScenarioUnitRepository(db), new CloudDispersalRepository(db),
    new RoutePlanRepository(db), new WaypointRepository(db));
var reports = new ReportService(db, paths);
var ammunition = new AmmunitionSpecRepository(db).GetAll();

// Takes scenarios matching "Demo", page 1 with up to 100 results, and sorts them by creation time
// so the runs follow the order the scenarios were created.
foreach (var scenario in scenarios.SearchScenarios("Demo", "", "", 1, 100).Items.OrderBy(s => s.CreatedAt))
{
    // A new engine and frame store per scenario, so no state carries over from the previous run.
    var engine = new SimulationEngine(scenarios, new FrameDataStore(dbManager),
        AlgorithmFactory.Create<IDamageModel>(), paths,
        new DefensePlanner(ammunition, PlannerConfig.Load(paths)));
    engine.Initialize(scenario.Id);
    // Fixed steps of 1/TickRate seconds, for example 0.05 s at a tick rate of 20, until the engine
    // leaves the Running state.
    while (engine.State == SimulationState.Running)
        engine.Tick(1f / scenario.TickRate);
    // The state is read before Stop, so the report records the state that ended the loop.
    var finalState = engine.State;
    engine.Stop();

    var events = engine.Events.ToList();
    // The detail cannot be null here, because the scenario id came from the search just made.
    var report = reports.Generate(scenario.Id, scenarios.GetScenarioDetail(scenario.Id)!, events,
        finalState.ToString(), engine.SimulationTime);
    var pdf = reports.ExportToFile(report.Id, Path.Combine(root, "reports"), "pdf");

    int Count(SimEventType t) => events.Count(e => e.Type == t);
    Console.WriteLine($"{scenario.Name}: {finalState}, 发现 {Count(SimEventType.TargetDetected)}, " +
        $"发射 {Count(SimEventType.MunitionLaunched)}, 云团 {Count(SimEventType.CloudGenerated)}, " +
        $"摧毁 {Count(SimEventType.DroneDestroyed)}, 抵达 {Count(SimEventType.DroneReachedTarget)}, " +
        $"侵入 {Count(SimEventType.ZoneIntruded)}, 结果 {(InterceptResult)report.InterceptResult}, {pdf}");
}
