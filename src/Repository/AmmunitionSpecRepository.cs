/*
 * Ammunition spec rows through the base class's key-based CRUD, with no extra queries.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class AmmunitionSpecRepository : BaseRepository<AmmunitionSpec>
    {
        public AmmunitionSpecRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
