/*
 * One drone batch in a scenario: a drone type reference, a wave id and a quantity, indexed by
 * scenario.
 */
using SQLite;
using System;

namespace CounterDrone.Core.Models;

/// <summary>
/// 想定中的无人机批次配置
/// </summary>
[Table("ScenarioDrone")]
public class ScenarioDrone
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [Indexed]
    public string ScenarioId { get; set; } = string.Empty;
    /// <summary>
    /// Holds a DroneSpec Id as plain text, and nothing here checks that it exists.
    /// </summary>
    public string DroneSpecId { get; set; } = string.Empty;   // 关联 DroneSpec.Id
    public string WaveId { get; set; } = string.Empty;
    public int Quantity { get; set; } = 1;
}
