/*
 * Key-value rows in the Meta table. Key is the primary key, so each key holds one value.
 */
using SQLite;

namespace CounterDrone.Core.Models;

/// <summary>
/// 数据库元数据表 (键值对)
/// </summary>
[Table("Meta")]
internal class MetaEntry
{
    [PrimaryKey]
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
