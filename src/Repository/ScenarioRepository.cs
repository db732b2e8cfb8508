/*
 * Reads Scenario rows through the base repository's connection. It offers a lookup by scenario
 * number, and a filtered, newest-first page of scenarios together with the count of all matches.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using CounterDrone.Core.Models;
using CounterDrone.Core.Data;

namespace CounterDrone.Core.Repository
{
    public class ScenarioRepository : BaseRepository<Scenario>
    {
        public ScenarioRepository(SQLiteConnection db) : base(db) { }
        public Scenario GetByScenarioNumber(string scenarioNumber)
        {
            // Returns the first matching row, or null when no row has that number.
            return Db.Table<Scenario>().FirstOrDefault(t => t.ScenarioNumber == scenarioNumber);
        }

        /// <summary>分页查询场景</summary>
        /// <param name="keyword">名称/编号模糊匹配</param>
        /// <param name="dateFrom">创建日期起 YYYY-MM-DD</param>
        /// <param name="dateTo">创建日期止 YYYY-MM-DD</param>
        /// <param name="offset">偏移量</param>
        /// <param name="limit">每页大小</param>
        /// <param name="totalCount">总记录数</param>
        public List<Scenario> Search(
            string keyword, string dateFrom, string dateTo,
            int offset, int limit, out int totalCount)
        {
            IQueryable<Scenario> q = Db.Table<Scenario>().AsQueryable();

            if (!string.IsNullOrWhiteSpace(keyword))
                q = q.Where(t => t.Name.Contains(keyword)
                              || t.ScenarioNumber.Contains(keyword));

            // CreatedAt is compared with the bounds as text by CompareTo. A stored value that
            // begins with dateTo and then goes on, such as with a time part, sorts after dateTo
            // and falls outside the range.
            if (!string.IsNullOrWhiteSpace(dateFrom))
                q = q.Where(t => t.CreatedAt.CompareTo(dateFrom) >= 0);

            if (!string.IsNullOrWhiteSpace(dateTo))
                q = q.Where(t => t.CreatedAt.CompareTo(dateTo) <= 0);

            // Counted before Skip and Take, so totalCount covers every match, not just the page.
            totalCount = q.Count();
            return q.OrderByDescending(t => t.CreatedAt)
                    .Skip(offset)
                    .Take(limit)
                    .ToList();
        }

    }
}
