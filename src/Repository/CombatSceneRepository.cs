/*
 * Combat scene rows through the base class's key-based CRUD, nothing more.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class CombatSceneRepository : BaseRepository<CombatScene>
    {
        public CombatSceneRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
