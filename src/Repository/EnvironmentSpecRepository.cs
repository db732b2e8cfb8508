/*
 * Environment spec rows through the base class's key-based CRUD, with no extra queries.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class EnvironmentSpecRepository : BaseRepository<EnvironmentSpec>
    {
        public EnvironmentSpecRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
