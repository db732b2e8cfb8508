/*
 * Decides how many lanes a drone wave needs and how far apart they are, based on whether one cloud
 * of the given radius can span the formation. The result is one lane or one lane per drone.
 */
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 默认车道划分策略.
/// 规则: 若 (lateralCount-1)*lateralSpacing &lt;= cloudRadius 且 (longitudinalCount-1)*longitudinalSpacing &lt;= cloudRadius,
///       则单弹云可覆盖, 视为单车道; 否则每机独立车道.
/// </summary>
public class DefaultLaneDivider : ILaneDivider
{
    public (int laneCount, float spacing) Divide(DroneWave wave, float cloudRadius)
    {
        // A wave with no route, or with at most one drone, gets a single lane with zero spacing.
        if (wave.Route == null || wave.Quantity <= 1)
        {
            return (1, 0);
        }

        if (wave.Route.FormationMode != (int)FormationMode.Formation)
        {
            // 非编队飞行 → 独立车道
            return (wave.Quantity, (float)wave.Route.LateralSpacing);
        }

        // When the counts are missing, all drones are assumed to fly side by side in one row.
        var lateralCount = wave.Route.LateralCount ?? wave.Quantity;
        var longitudinalCount = wave.Route.LongitudinalCount ?? 1;
        var effectiveLateralSpan = (lateralCount - 1) * (float)wave.Route.LateralSpacing;
        var effectiveLongitudinalSpan = (longitudinalCount - 1) * (float)wave.Route.LongitudinalSpacing;

        // For example, 3 abreast at 4 m spacing gives an 8 m span, which a 10 m radius covers, so
        // the result is one lane.
        if (effectiveLateralSpan <= cloudRadius && effectiveLongitudinalSpan <= cloudRadius)
        {
            // 编队在弹云覆盖范围内 → 单车道 (弹云覆盖整个编队)
            return (1, 0);
        }

        // 编队宽度或长度超出弹云半径 → 每机独立车道
        var laneSpacing = (float)wave.Route.LateralSpacing;
        // The lateral spacing is used even when only the longitudinal span was too large.
        return (wave.Quantity, laneSpacing);
    }
}
