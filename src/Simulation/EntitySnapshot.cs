/*
 * One entity's state for one frame. FrameDataStore serializes the whole struct to JSON for each
 * stored row, so any property added here is stored as well; X, Y and Z position also go into their
 * own columns.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Simulation;

/// <summary>
/// 单个实体在一帧中的状态快照（值类型，逐帧重建不产生堆分配）。
/// </summary>
public struct EntitySnapshot
{
    public string EntityId { get; set; }
    public EntityType EntityType { get; set; }
    /// <summary>
    /// Y is height; X and Z are horizontal, and the physics tests treat X as east and Z as north.
    /// </summary>
    public float PosX { get; set; }
    public float PosY { get; set; }
    public float PosZ { get; set; }
    public float VelX { get; set; }
    public float VelY { get; set; }
    public float VelZ { get; set; }
    /// <summary>DamageStage 枚举值（仅无人机）</summary>
    public int DamageStage { get; set; }
    public float Hp { get; set; }
    public string? ModelId { get; set; }
    /// <summary>PlatformState 名称（仅发射平台）</summary>
    public string? PlatformStateStr { get; set; }
    public float CloudRadius { get; set; }
    public float CloudOpacity { get; set; }
    public int CloudPhase { get; set; }
    public float CloudElapsed { get; set; }
}
