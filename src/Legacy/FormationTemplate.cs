/*
 * Holds a formation preset made of lateral and longitudinal counts, spacings and axis choices, and
 * copies those seven values into a new RoutePlan.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Legacy;

/// <summary>
/// Unlike the other presets, this class has no Table or PrimaryKey attribute.
/// </summary>
public class FormationTemplate
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int FormationMode { get; set; }
    /// <summary>
    /// Both counts start at 1 and the spacings at 0, so an untouched template describes a single
    /// slot.
    /// </summary>
    public int LateralCount { get; set; } = 1;
    public int LongitudinalCount { get; set; } = 1;
    public double LateralSpacing { get; set; }
    public double LongitudinalSpacing { get; set; }
    public int LateralAxis { get; set; } = 2;
    public int LongitudinalAxis { get; set; } = 0;

    public RoutePlan ToRoutePlan() => new()
    {
        FormationMode = FormationMode, LateralCount = LateralCount, LongitudinalCount = LongitudinalCount,
        LateralSpacing = LateralSpacing, LongitudinalSpacing = LongitudinalSpacing,
        LateralAxis = LateralAxis, LongitudinalAxis = LongitudinalAxis
    };
}
