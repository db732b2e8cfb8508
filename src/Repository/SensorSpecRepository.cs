/*
 * Gives SensorSpec rows only the inherited BaseRepository operations.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class SensorSpecRepository : BaseRepository<SensorSpec>
    {
        public SensorSpecRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
