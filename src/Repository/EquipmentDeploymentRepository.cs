/*
 * Adds per-task queries and deletion for EquipmentDeployment rows on top of the shared base
 * repository, with an optional filter on equipment role.
 */
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Repository;

public class EquipmentDeploymentRepository : BaseRepository<EquipmentDeployment>
{
    public EquipmentDeploymentRepository(SQLiteConnection db) : base(db) { }

    public List<EquipmentDeployment> GetByTaskId(string taskId)
        => Db.Table<EquipmentDeployment>().Where(e => e.TaskId == taskId).ToList();

    public List<EquipmentDeployment> GetByTaskIdAndRole(string taskId, int equipmentRole)
        => Db.Table<EquipmentDeployment>().Where(e => e.TaskId == taskId && e.EquipmentRole == equipmentRole).ToList();

    public void DeleteByTaskId(string taskId)
    {
        // Rows are loaded first and then deleted one at a time, so the number of delete calls
        // equals the number of rows. A task with no equipment deletes nothing.
        var list = GetByTaskId(taskId);
        foreach (var e in list) Db.Delete(e);
    }
}
