using SQLite;

namespace CounterDrone.Core.Models;

/// <summary>
/// 作战场景 (v1.0 数据库字段设计 2.3.5, 与想定 1:1 关系)
/// </summary>
[Table("CombatScene")]
public class CombatScene
{
    /// <summary>
    /// The scenario ID is the primary key, which gives the one-to-one link with Scenario.
    /// </summary>
    [PrimaryKey]
    public string ScenarioId { get; set; } = string.Empty;
    public int SceneType { get; set; } = 1;               // SceneType 枚举: 1=无助推平地, 2=有助推平地
    public string TimeOfDay { get; set; } = "12:00";
    public double WindSpeed { get; set; } = 5;            // m/s
    public int WeatherType { get; set; } = 0;             // WeatherType 枚举
    /// <summary>
    /// Holds a compass sector index on a 16-point rose, not degrees.
    /// </summary>
    public int WindDirection { get; set; }                // 16方位
    public double Temperature { get; set; } = 20;         // °C
    public double Humidity { get; set; } = 60;            // %
    public double Pressure { get; set; } = 1013;          // hPa
    public double Visibility { get; set; } = 5000;        // m
    /// <summary>
    /// The width, length and height bound the simulated space. The defaults give a 4 km × 10 km
    /// area with a 1 km interception ceiling.
    /// </summary>
    public double SceneWidth { get; set; } = 4000;         // 场景宽度 (m)
    public double SceneLength { get; set; } = 10000;       // 场景长度 (m)
    public double SceneHeight { get; set; } = 1000;        // 拦截空域高度 (m)
}
