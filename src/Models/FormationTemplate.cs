/*
 * Named formation layout stored in SQLite and turned into a RoutePlan on demand.
 */
using SQLite;

namespace CounterDrone.Core.Models;

/// <summary>
/// 编队模板定义
/// </summary>
[Table("FormationTemplate")]
public class FormationTemplate
{
    [PrimaryKey]
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int FormationMode { get; set; }
    public int LateralCount { get; set; } = 1;
    public int LongitudinalCount { get; set; } = 1;
    public double LateralSpacing { get; set; }
    public double LongitudinalSpacing { get; set; }
    public int LateralAxis { get; set; } = 2;
    public int LongitudinalAxis { get; set; } = 0;

    /// <summary>
    /// The new RoutePlan gets its own GUID Id but no ScenarioId or WaveId. Both counts become
    /// nullable ints that carry values, and the axis defaults of 2 and 0 match RoutePlan's own.
    /// </summary>
    public RoutePlan ToRoutePlan() => new RoutePlan
    {
        FormationMode = FormationMode,
        LateralCount = LateralCount,
        LongitudinalCount = LongitudinalCount,
        LateralSpacing = LateralSpacing,
        LongitudinalSpacing = LongitudinalSpacing,
        LateralAxis = LateralAxis,
        LongitudinalAxis = LongitudinalAxis
    };
}
