/*
 * Model info rows through the base class's key-based CRUD only.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class ModelRepository : BaseRepository<ModelInfo>
    {
        public ModelRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
