/*
 * Cloud dispersal rows through the base class's key-based CRUD, nothing more.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class CloudDispersalRepository : BaseRepository<CloudDispersal>
    {
        public CloudDispersalRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
