using SQLite;
using System;

namespace CounterDrone.Core.Models;

/// <summary>
/// 活跃航线计划 (v1.0 数据库字段设计 2.3.4)
/// 与 ScenarioDrone 批次一一对应
/// </summary>
[Table("RoutePlan")]
public class RoutePlan
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [Indexed]
    public string ScenarioId { get; set; } = string.Empty;
    [Indexed]
    public string WaveId { get; set; } = string.Empty;
    public double LateralSpacing { get; set; } = 50;      // m
    public double LongitudinalSpacing { get; set; } = 50; // m
    public int FormationMode { get; set; }                // FormationMode 枚举
    /// <summary>
    /// A null count means "not specified", which is distinct from 0.
    /// </summary>
    public int? LateralCount { get; set; }
    public int? LongitudinalCount { get; set; }
    /// <summary>
    /// The defaults spread the formation laterally along Z and longitudinally along X. Y is the
    /// vertical axis, as the Altitude = Y mapping in RouteTemplate shows.
    /// </summary>
    public int LateralAxis { get; set; } = 2;             // 横向扩散轴 (0=X, 1=Y, 2=Z)
    public int LongitudinalAxis { get; set; } = 0;        // Longitudinal spread axis (0=X, 1=Y, 2=Z)
    public string ETA { get; set; } = string.Empty;
}
