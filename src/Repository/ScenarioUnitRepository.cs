/*
 * Queries ScenarioUnit rows by scenario, optionally narrowed to one equipment role. It deletes a
 * scenario's units by loading them and removing each row.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace CounterDrone.Core.Repository
{
    public class ScenarioUnitRepository : BaseRepository<ScenarioUnit>
    {
        public ScenarioUnitRepository(SQLite.SQLiteConnection db) : base(db) { }
        public List<ScenarioUnit> GetByScenarioId(string scenarioId)
        {
            return Db.Table<ScenarioUnit>()
                     .Where(e => e.ScenarioId == scenarioId)
                     .ToList();
        }

        public List<ScenarioUnit> GetByScenarioIdAndRole(string scenarioId, int equipmentRole)
        {
            return Db.Table<ScenarioUnit>()
                     .Where(e => e.ScenarioId == scenarioId
                              && e.EquipmentRole == equipmentRole)
                     .ToList();
        }
        public void DeleteByScenarioId(string scenarioId)
        {
            // Each row is deleted by its own call, with no transaction opened here, so a failure
            // part way leaves the earlier rows already removed.
            var list = GetByScenarioId(scenarioId);
            foreach (var e in list)
                Db.Delete(e);
        }
    }
}
