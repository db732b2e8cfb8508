/*
 * Summary row for one completed simulation run, with copied scenario identity, counts, an outcome
 * code and JSON and text content.
 */
using SQLite;
using System;

namespace CounterDrone.Core.Models;

/// <summary>
/// 仿真结束报告 (一次仿真一份)
/// </summary>
[Table("SimulationReport")]
public class SimulationReport
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    [Indexed]
    public string ScenarioId { get; set; } = string.Empty;
    public string ScenarioName { get; set; } = string.Empty;
    public string ScenarioNumber { get; set; } = string.Empty;
    public string CompletedAt { get; set; } = string.Empty;
    public int DroneCount { get; set; }
    public int UnitCount { get; set; }
    public int InterceptResult { get; set; }  // 0=全部拦截, 1=部分拦截, 2=未拦截
    /// <summary>
    /// This is the only string here without an initializer, so it is null until set.
    /// </summary>
    public string ReportDataJson { get; set; }
    public string Content { get; set; } = string.Empty;
}
