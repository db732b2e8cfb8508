/*
 * Generic single-table access over a sqlite-net connection. A subclass gets whole-table reads,
 * lookup and delete by string primary key, and whole-row insert and update.
 */
using System.Collections.Generic;
using SQLite;

namespace CounterDrone.Core.Data
{
    /// <summary>
    /// 仓储基类：单表按主键的增删改查，连接由调用方提供。
    /// </summary>
    public class BaseRepository<T> where T : class, new()
    {
        /// <summary>
        /// The connection is owned by the caller; subclasses use it directly for their own queries.
        /// </summary>
        protected readonly SQLiteConnection Db;

        public BaseRepository(SQLiteConnection db)
        {
            Db = db;
        }

        public List<T> GetAll() => Db.Table<T>().ToList();

        /// <summary>按主键查询，不存在时返回 null。</summary>
        public T? GetById(string id) => Db.Find<T>(id);

        public int Insert(T item) => Db.Insert(item);

        public int Update(T item) => Db.Update(item);

        /// <summary>
        /// Returns the number of rows removed, 0 when no row has that key.
        /// </summary>
        public int Delete(string id) => Db.Delete<T>(id);
    }
}
