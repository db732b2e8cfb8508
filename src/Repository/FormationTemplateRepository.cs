/*
 * Formation template rows through the base class's key-based CRUD, with no extra queries.
 */
using CounterDrone.Core.Data;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Repository
{
    public class FormationTemplateRepository : BaseRepository<FormationTemplate>
    {
        public FormationTemplateRepository(SQLite.SQLiteConnection db) : base(db) { }
    }
}
