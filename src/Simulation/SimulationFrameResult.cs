/*
 * Carries one Tick's outcome; because the same instance is reused, anything read from it after the
 * next Tick reflects that later frame.
 */
namespace CounterDrone.Core.Simulation;

/// <summary>
/// SimulationEngine.Tick 的返回结果；引擎逐帧复用同一实例。
/// </summary>
public class SimulationFrameResult
{
    public SimulationState State { get; set; }
    public int FrameIndex { get; set; }
    public float SimulationTime { get; set; }
    /// <summary>未运行或不记录帧时为 null</summary>
    public List<EntitySnapshot>? EntitySnapshots { get; set; }
    /// <summary>未运行时为 null</summary>
    public List<SimEvent>? NewEvents { get; set; }
}
