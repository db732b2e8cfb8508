/*
 * Scenario drone batch rows, with reads by scenario and deletion of a whole scenario's batches.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Repository;

public class ScenarioDroneRepository : BaseRepository<ScenarioDrone>
{
    public ScenarioDroneRepository(SQLiteConnection db) : base(db) { }

    public List<ScenarioDrone> GetByScenarioId(string scenarioId)
        => Db.Table<ScenarioDrone>().Where(d => d.ScenarioId == scenarioId).ToList();

    /// <summary>
    /// Deletes each row found for the scenario; an unknown scenario id deletes nothing.
    /// </summary>
    public void DeleteByScenarioId(string scenarioId)
    {
        foreach (var d in GetByScenarioId(scenarioId)) Db.Delete(d);
    }
}
