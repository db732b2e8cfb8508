/*
 * Stores a named weather preset in SQLite and converts it into a CombatScene.
 */
using SQLite;

namespace CounterDrone.Core.Models;

/// <summary>
/// 环境预设参数
/// </summary>
[Table("EnvironmentSpec")]
public class EnvironmentSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int WeatherType { get; set; }
    public double WindSpeed { get; set; }
    public int WindDirection { get; set; }
    public double Temperature { get; set; } = 20;
    public double Humidity { get; set; } = 60;
    public double Pressure { get; set; } = 1013;
    public double Visibility { get; set; } = 5000;

    /// <summary>
    /// Copies only the seven weather fields. ScenarioId is left unset, and SceneType, TimeOfDay and
    /// the scene dimensions keep CombatScene's own initial values.
    /// </summary>
    public CombatScene ToCombatScene() => new CombatScene
    {
        WeatherType = WeatherType,
        WindSpeed = WindSpeed,
        WindDirection = WindDirection,
        Temperature = Temperature,
        Humidity = Humidity,
        Pressure = Pressure,
        Visibility = Visibility
    };
}
