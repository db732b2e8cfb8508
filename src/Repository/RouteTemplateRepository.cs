/*
 * Route template rows through the base class's key-based CRUD, nothing more.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class RouteTemplateRepository : BaseRepository<RouteTemplate>
    {
        public RouteTemplateRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
