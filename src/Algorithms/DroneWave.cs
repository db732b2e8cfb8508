/*
 * Describes one drone wave and estimates its arrival. GetArrivalTime finds the point on the route
 * nearest the midpoint of the first and last waypoints, subtracts DetectArc from its arc length
 * and divides by the first waypoint's speed. Priority ranks waves by ThreatIndex over ArrivalTime.
 */
using CounterDrone.Core.Models;
using System;
using System.Collections.Generic;

namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 无人机波次 — 机型、数量、航线计划与航点
/// </summary>
public class DroneWave
{
    public string WaveId { get; set; } = string.Empty;
    public DroneSpec Profile { get; set; } = new();
    public int Quantity { get; set; } = 1;
    public RoutePlan Route { get; set; } = new();
    public List<Waypoint> Waypoints { get; set; } = new();
    public float ArrivalTime { get; set; }             // 到达时间
    public float ThreatIndex { get; set; }             // 威胁程度指数
    /// <summary>
    /// Dividing by ArrivalTime + 1 keeps the divisor positive. For example, ThreatIndex 10 gives 2
    /// at ArrivalTime 4 and 10 at ArrivalTime 0.
    /// </summary>
    public float Priority => ArrivalTime > -1 ? ThreatIndex / (ArrivalTime + 1) : ThreatIndex;  // 优先级 (高 = 先打)

    // ── 引擎运行时参数 ──
    public float DetectArc { get; set; }               // 探测距离 (m)
    public float DetectAccuracy { get; set; }          // 探测精度 — 1σ RMS 误差 (m)

    /// <summary>
    /// The method returns the time without storing it, so ArrivalTime must be assigned separately
    /// before Priority reflects it.
    /// </summary>
    public float GetArrivalTime()
    {
        if (Waypoints.Count < 2) return 0;

        // 首末航点的中点
        var first = Waypoints[0];
        var last = Waypoints[^1];
        float midX = ((float)first.PosX + (float)last.PosX) / 2f;
        float midZ = ((float)first.PosZ + (float)last.PosZ) / 2f;

        // 弧长参数化: 航线弯曲时直线投影严重高估.
        float distToMid = RouteGeometry.ArcLengthNearestTo(Waypoints, midX, midZ) - DetectArc;
        // A midpoint already within DetectArc counts as arrival at 0. This check comes before the
        // speed check, so no speed error is raised in that case.
        if (distToMid <= 0) return 0;

        float speed = (float)Waypoints[0].Speed;
        if (speed <= 0)
            throw new InvalidOperationException($"威胁 {WaveId}: 航路点速度必须 > 0");
        // Dividing speed by 3.6 converts km/h to m/s. For example, 1000 m at 72 gives 1000 / 20 =
        // 50 s.
        return distToMid / (speed / 3.6f);
    }
}
