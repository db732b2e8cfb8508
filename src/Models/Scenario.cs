/*
 * SQLite row for a scenario: identity, a unique number, the current step, the tick rate,
 * timestamps and status.
 */
using SQLite;
using System;

namespace CounterDrone.Core.Models;

/// <summary>
/// 想定实体 (v1.0 数据库字段设计 2.1)
/// </summary>
[Table("Scenario")]
public class Scenario
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [NotNull]
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// [Unique] makes an insert fail when another row already has the same ScenarioNumber.
    /// </summary>
    [Unique]
    public string ScenarioNumber { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int CurrentStep { get; set; } = 1;  // 1..10
    public int TickRate { get; set; } = 20;    // Hz
    /// <summary>
    /// Both timestamps are set once at construction as round-trip ISO 8601 UTC text, and nothing
    /// here refreshes UpdatedAt.
    /// </summary>
    public string CreatedAt { get; set; } = DateTime.UtcNow.ToString("o");
    public string UpdatedAt { get; set; } = DateTime.UtcNow.ToString("o");
    public int Status { get; set; }            // 想定状态
}
