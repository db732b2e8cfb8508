/*
 * Looks up simulation tasks by task number and runs a paged search, filtered by keyword and
 * creation-time range, that returns the newest tasks first.
 */
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Repository;

public class SimTaskRepository : BaseRepository<SimTask>
{
    public SimTaskRepository(SQLiteConnection db) : base(db) { }

    public SimTask? GetByTaskNumber(string taskNumber)
        => Db.Table<SimTask>().FirstOrDefault(t => t.TaskNumber == taskNumber);

    public List<SimTask> Search(string? keyword, string? dateFrom, string? dateTo, int offset, int limit, out int totalCount)
    {
        var query = Db.Table<SimTask>().AsQueryable();
        // Blank or whitespace filters are skipped. The keyword matches a substring of either the
        // name or the task number.
        if (!string.IsNullOrWhiteSpace(keyword))
            query = query.Where(t => t.Name.Contains(keyword) || t.TaskNumber.Contains(keyword));
        // Date bounds are compared as strings against the stored timestamps, so they must use the
        // same format. A date-only string sorts before every timestamp on that day, so as an upper
        // bound it leaves that day out.
        if (!string.IsNullOrWhiteSpace(dateFrom))
            query = query.Where(t => t.CreatedAt.CompareTo(dateFrom) >= 0);
        if (!string.IsNullOrWhiteSpace(dateTo))
            query = query.Where(t => t.CreatedAt.CompareTo(dateTo) <= 0);
        // The total is counted before ordering and paging, so it reports every match and not just
        // the returned page.
        totalCount = query.Count();
        return query.OrderByDescending(t => t.CreatedAt).Skip(offset).Take(limit).ToList();
    }
}
