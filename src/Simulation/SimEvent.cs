/*
 * Plain record of one simulation event; source, target and description default to empty strings
 * rather than null.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Simulation;

/// <summary>
/// 仿真事件：类型、发生时刻 (s)、源实体、目标实体与描述。
/// </summary>
public class SimEvent
{
    public SimEventType Type { get; set; }
    public float OccurredAt { get; set; }
    public string SourceId { get; set; } = string.Empty;
    public string TargetId { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
