/*
 * Holds a weather and atmosphere preset in the EnvironmentSpec table and copies its seven values
 * one-to-one into a new CombatScene.
 */
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Legacy;

[Table("EnvironmentSpec")]
public class EnvironmentSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int WeatherType { get; set; }
    public double WindSpeed { get; set; }
    public int WindDirection { get; set; }
    /// <summary>
    /// Temperature, humidity, pressure and visibility start at 20, 60, 1013 and 5000 when a spec is
    /// created in code.
    /// </summary>
    public double Temperature { get; set; } = 20;
    public double Humidity { get; set; } = 60;
    public double Pressure { get; set; } = 1013;
    public double Visibility { get; set; } = 5000;

    public CombatScene ToCombatScene() => new()
    {
        WeatherType = WeatherType, WindSpeed = WindSpeed, WindDirection = WindDirection,
        Temperature = Temperature, Humidity = Humidity, Pressure = Pressure, Visibility = Visibility
    };
}
