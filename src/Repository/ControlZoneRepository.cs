/*
 * Control zone rows, with reads by scenario in OrderIndex order and a scenario-wide delete.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Repository;

public class ControlZoneRepository : BaseRepository<ControlZone>
{
    public ControlZoneRepository(SQLiteConnection db) : base(db) { }

    /// <summary>按 OrderIndex 排序</summary>
    public List<ControlZone> GetByScenarioId(string scenarioId)
        => Db.Table<ControlZone>().Where(z => z.ScenarioId == scenarioId).OrderBy(z => z.OrderIndex).ToList();

    /// <summary>
    /// Deletes row by row after the query, so a scenario with no zones deletes nothing.
    /// </summary>
    public void DeleteByScenarioId(string scenarioId)
    {
        foreach (var z in GetByScenarioId(scenarioId)) Db.Delete(z);
    }
}
