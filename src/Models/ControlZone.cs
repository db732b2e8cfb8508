/*
 * SQLite row for a control zone: an altitude band plus a polygon stored as JSON, indexed by
 * scenario and ordered by OrderIndex.
 */
using SQLite;
using System;

namespace CounterDrone.Core.Models;

/// <summary>
/// 管制区域 (v1.0 数据库字段设计 2.3.2)
/// </summary>
[Table("ControlZone")]
public class ControlZone
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [Indexed]
    public string ScenarioId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public double MinAltitude { get; set; }               // m
    public double MaxAltitude { get; set; }               // m
    [NotNull]
    public string VerticesJson { get; set; } = "[]";      // [[x1,z1], ...] ≥ 3 个顶点
    public int OrderIndex { get; set; }
}
