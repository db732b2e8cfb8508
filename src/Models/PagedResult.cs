/*
 * One page of query items plus the counts needed for paging.
 */
using System.Collections.Generic;

namespace CounterDrone.Core.Models;

/// <summary>
/// 分页查询结果
/// </summary>
public class PagedResult<T>
{
    public List<T> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    /// <summary>
    /// Ceiling division: 45 items at 20 per page gives (45 + 19) / 20 = 3, and a PageSize of zero
    /// or less yields 0.
    /// </summary>
    public int TotalPages => PageSize > 0 ? (TotalCount + PageSize - 1) / PageSize : 0;
}
