/*
 * Holds planner data. InterceptCandidate pairs a fire unit and ammo type with an earliest
 * intercept time and a kill probability. UnitAssignment records one unit's rounds and fire events
 * against a wave, DefensePlan gathers assignments with a merged event list and counts, and
 * PlannerResult carries two plans.
 */
using CounterDrone.Core.Models;
using System.Collections.Generic;

namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 单发射单元 × 单威胁的拦截候选
/// </summary>
public class InterceptCandidate
{
    public FireUnit Unit { get; set; }
    public AerosolType AmmoType { get; set; }
    public float EarliestInterceptTime { get; set; }
    public float KillProbability { get; set; }
}

/// <summary>
/// 单发射单元的执行详情 — 射击时刻与射击事件
/// </summary>
public class UnitAssignment
{
    public string FireUnitId { get; set; } = string.Empty;
    public string DroneWaveId { get; set; } = string.Empty;
    public AerosolType AmmoType { get; set; }
    public int RoundsFired { get; set; }
    public float FirstFireTime { get; set; }
    /// <summary>
    /// The list starts empty rather than null, so events can be appended without a check.
    /// </summary>
    public List<FireEvent> FireEvents { get; set; } = new();
}

/// <summary>
/// 防御方案结果
/// </summary>
public class DefensePlan
{
    public List<UnitAssignment> Assignments { get; set; } = new();
    public List<FireEvent> MergedSchedule { get; set; } = new();
    public float OverallProbability { get; set; }
    public int ThreatsEngaged { get; set; }      // 已分配拦截的威胁数
    public int ThreatsUnengaged { get; set; }    // 未能拦截的威胁数
    /// <summary>
    /// This is an internal field rather than a property, so it is visible only inside this
    /// assembly, and it starts null, unlike Summary.
    /// </summary>
    internal string RejectReason;                  // 未能拦截的原因
    public string Summary { get; set; } = string.Empty;
}

/// <summary>
/// 规划输出 — 推荐方案 (Best) 与有害方案 (Critical)
/// </summary>
public class PlannerResult
{
    public DefensePlan Best { get; set; } = new();
    public DefensePlan Critical { get; set; } = new();
}
