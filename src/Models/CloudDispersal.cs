using SQLite;

namespace CounterDrone.Core.Models;

/// <summary>
/// 云团扩散配置 (v1.0 数据库字段设计 2.3.1)
/// </summary>
[Table("CloudDispersal")]
public class CloudDispersal
{
    /// <summary>
    /// The primary key is the scenario ID, so each scenario holds at most one cloud dispersal row,
    /// and saving again replaces it.
    /// </summary>
    [PrimaryKey]
    public string ScenarioId { get; set; } = string.Empty;
    public int AerosolType { get; set; }                  // AerosolType 枚举
    public double DisperseHeight { get; set; } = 300;     // m
    public int TriggerMode { get; set; }                  // TriggerMode 枚举
    public double SpreadAngle { get; set; }               // °
    public double InitialScale { get; set; } = 1000;      // m
    public int ReleaseMode { get; set; }                  // ReleaseMode 枚举
    public double PositionX { get; set; }                 // 释放坐标 X (m)
    public double PositionY { get; set; }                 // 释放坐标 Y (m)
    public double PositionZ { get; set; }                 // 释放坐标 Z (m)
    /// <summary>
    /// The recommended and critical fields stay null until a plan has filled them in, so null means
    /// "not computed" rather than zero.
    /// </summary>
    public double? RecommendedPosX { get; set; }          // 推荐释放位置 X (m)
    public double? RecommendedPosY { get; set; }          // 推荐释放位置 Y (m)
    public double? RecommendedPosZ { get; set; }          // 推荐释放位置 Z (m)
    public double? RecommendedTiming { get; set; }        // 推荐释放时机 (s)
    public double? CriticalPosX { get; set; }             // 有害位置 X (m)
    public double? CriticalPosY { get; set; }             // 有害位置 Y (m)
    public double? CriticalPosZ { get; set; }             // 有害位置 Z (m)
    public double? CriticalTiming { get; set; }           // 有害时机 (s)
    public double Duration { get; set; } = 60;            // s
    public double ReleaseInterval { get; set; } = 5;      // s
    public int SalvoRounds { get; set; }                  // 弹数
    public double SalvoSpacing { get; set; }              // m
    public double TotalAmount { get; set; } = 50;         // kg
    /// <summary>
    /// Stored as a percentage, so 85 means 0.85.
    /// </summary>
    public double? EstimatedProbability { get; set; }     // 估计杀伤概率 (%)
    public int PositionMode { get; set; } = 1;            // PositionMode 枚举 (仅干扰中心机动使用)
    /// <summary>
    /// Only "Manual" and "Computed" are expected. Any other string is stored as given.
    /// </summary>
    public string Source { get; set; } = "Manual";        // "Manual" | "Computed"
}
