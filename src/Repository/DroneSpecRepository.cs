/*
 * Drone spec rows through the base class's key-based CRUD, nothing more.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class DroneSpecRepository : BaseRepository<DroneSpec>
    {
        public DroneSpecRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
