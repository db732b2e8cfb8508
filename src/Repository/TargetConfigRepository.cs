/*
 * Reads and removes the TargetConfig rows that belong to one task, building on the shared base
 * repository.
 */
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Repository;

public class TargetConfigRepository : BaseRepository<TargetConfig>
{
    public TargetConfigRepository(SQLiteConnection db) : base(db) { }

    public List<TargetConfig> GetByTaskId(string taskId)
        => Db.Table<TargetConfig>().Where(t => t.TaskId == taskId).ToList();

    public void DeleteByTaskId(string taskId)
    {
        // Loads the task's rows and then deletes them one by one. If no rows match, nothing is
        // deleted.
        var list = GetByTaskId(taskId);
        foreach (var t in list) Db.Delete(t);
    }
}
