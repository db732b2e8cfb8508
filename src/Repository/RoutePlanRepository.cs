/*
 * Route plan rows, with reads by scenario, lookup of one scenario's route for a wave, and deletion
 * of all of a scenario's routes.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Repository;

public class RoutePlanRepository : BaseRepository<RoutePlan>
{
    public RoutePlanRepository(SQLiteConnection db) : base(db) { }

    /// <summary>
    /// No ordering is applied, so rows come back in query order.
    /// </summary>
    public List<RoutePlan> GetByScenarioId(string scenarioId)
        => Db.Table<RoutePlan>().Where(r => r.ScenarioId == scenarioId).ToList();

    /// <summary>唯一索引保证每个想定每个波次至多一条</summary>
    public RoutePlan? GetByScenarioAndWave(string scenarioId, string waveId)
        => Db.Table<RoutePlan>().FirstOrDefault(r => r.ScenarioId == scenarioId && r.WaveId == waveId);

    /// <summary>
    /// Removes each of the scenario's routes in turn; with none stored, nothing happens.
    /// </summary>
    public void DeleteByScenarioId(string scenarioId)
    {
        foreach (var r in GetByScenarioId(scenarioId)) Db.Delete(r);
    }
}
