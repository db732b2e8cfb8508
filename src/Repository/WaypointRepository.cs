/*
 * Loads a scenario's waypoints, either all of them or one wave's, always sorted by OrderIndex in
 * ascending order. It deletes all of a scenario's waypoints row by row.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using CounterDrone.Core.Models;
using CounterDrone.Core.Data;
namespace CounterDrone.Core.Repository
{
    public class WaypointRepository : BaseRepository<Waypoint>
    {
        public WaypointRepository(SQLiteConnection db) : base(db) { }

        /// <summary>按场景查询所有航线点（按 OrderIndex 排序）</summary>
        public List<Waypoint> GetByScenarioId(string scenarioId)
        {
            // Waypoints from every wave come back in one list, interleaved by OrderIndex.
            return Db.Table<Waypoint>()
                     .Where(w => w.ScenarioId == scenarioId)
                     .OrderBy(w => w.OrderIndex)
                     .ToList();
        }

        /// <summary>按场景+波次查询所有航线点</summary>
        public List<Waypoint> GetByScenarioAndWave(string scenarioId, string waveId)
        {
            return Db.Table<Waypoint>()
                     .Where(w => w.ScenarioId == scenarioId && w.WaveId == waveId)
                     .OrderBy(w => w.OrderIndex)
                     .ToList();
        }

        /// <summary>删除场景下所有航线点</summary>
        public void DeleteByScenarioId(string scenarioId)
        {
            // The lookup ignores WaveId, so every wave of the scenario is cleared.
            var list = GetByScenarioId(scenarioId);
            foreach (var w in list)
                Db.Delete(w);
        }
    }
}
