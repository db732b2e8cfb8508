/*
 * Holds the reference data read from defaults.json: a version string plus lists of ammunition,
 * formations, routes, fire units, launch platforms, drones, sensors and environments. Load reads
 * the file from the data root and FromJson reads a string. Both parse property names
 * case-insensitively and then validate. Validation throws if any required list is missing or
 * empty, and it turns a missing sensor list into an empty one. DatabaseManager compares Version
 * with its stored marker to decide whether to write these lists into the database again.
 */
using CounterDrone.Core.Models;
using CounterDrone.Core.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CounterDrone.Core;

/// <summary>
/// 默认数据容器（§3.4.1）。从 <c>defaults.json</c> 加载，版本号由 <c>Version</c> 维护。
/// 「型号定义统一存放于独立数据文件，随应用初始化装入数据库」 —
/// 修改 defaults.json 后，下次启动会检测版本变更并重新灌库（参见 <see cref="DatabaseManager"/>）。
/// </summary>
public class DefaultData
{
    /// <summary>
    /// If the JSON has no version, "0" is kept, and reseeding compares against this value.
    /// </summary>
    public string Version { get; set; } = "0";
    public List<AmmunitionSpec> Ammunition { get; set; } = new();
    public List<FormationTemplate> Formations { get; set; } = new();
    public List<RouteTemplate> Routes { get; set; } = new();

    /// <summary>
    /// These attributes map JSON keys that differ from the property names, such as
    /// "detectionEquipment" to Sensors and "weather" to Environments; the other properties match by
    /// name, ignoring case.
    /// </summary>
    [JsonPropertyName("fireUnits")]
    public List<FireUnitSpec> FireUnits { get; set; } = new();

    [JsonPropertyName("launchPlatforms")]
    public List<LaunchPlatformSpec> LaunchPlatforms { get; set; } = new();

    [JsonPropertyName("drones")]
    public List<DroneSpec> Drones { get; set; } = new();

    [JsonPropertyName("detectionEquipment")]
    public List<SensorSpec> Sensors { get; set; } = new();

    [JsonPropertyName("weather")]
    public List<EnvironmentSpec> Environments { get; set; } = new();

    /// <summary>
    /// 从数据目录下的 <c>defaults.json</c> 装入默认定义。
    /// 文件不存在时抛出异常（启动失败比静默降级更安全 — 不允许在没有权威型号数据时继续）。
    /// </summary>
    public static DefaultData Load(IPathProvider paths)
    {
        var path = Path.Combine(paths.GetDataRoot(), "defaults.json");
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"默认数据文件未找到: {path}");
        }

        var json = File.ReadAllText(path);
        var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        // Deserialize returns null when the JSON text is the literal null, which is rejected
        // below.
        var data = JsonSerializer.Deserialize<DefaultData>(json, opts);
        if (data == null)
        {
            throw new InvalidOperationException($"默认数据文件解析失败: {path}");
        }

        Validate(data, path);
        return data;
    }

    /// <summary>
    /// 直接从内存中的 JSON 字符串构造。
    /// </summary>
    public static DefaultData FromJson(string json)
    {
        var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        // This uses the same options and checks as Load, so data built from a string and from the
        // file pass the same rules.
        var data = JsonSerializer.Deserialize<DefaultData>(json, opts);
        if (data == null)
        {
            throw new InvalidOperationException("默认数据 JSON 解析失败");
        }

        Validate(data, "<string>");
        return data;
    }

    /// <summary>
    /// The checks run in a fixed order, so the message names only the first failing list. Null
    /// checks are needed because an explicit JSON null replaces the property's empty-list
    /// initializer.
    /// </summary>
    private static void Validate(DefaultData data, string source)
    {
        if (data.Ammunition == null || data.Ammunition.Count == 0)
        {
            throw new InvalidOperationException($"默认数据缺少 ammunition: {source}");
        }

        if (data.Formations == null || data.Formations.Count == 0)
        {
            throw new InvalidOperationException($"默认数据缺少 formations: {source}");
        }

        if (data.Routes == null || data.Routes.Count == 0)
        {
            throw new InvalidOperationException($"默认数据缺少 routes: {source}");
        }

        if (data.FireUnits == null || data.FireUnits.Count == 0)
        {
            throw new InvalidOperationException($"默认数据缺少 fireUnits: {source}");
        }

        if (data.LaunchPlatforms == null || data.LaunchPlatforms.Count == 0)
        {
            throw new InvalidOperationException($"默认数据缺少 launchPlatforms: {source}");
        }

        if (data.Drones == null || data.Drones.Count == 0)
        {
            throw new InvalidOperationException($"默认数据缺少 drones: {source}");
        }

        if (data.Environments == null || data.Environments.Count == 0)
        {
            throw new InvalidOperationException($"默认数据缺少 environments: {source}");
        }

        // Sensors 允许缺失（旧版 defaults.json 兼容）
        if (data.Sensors == null)
        {
            // Setting an empty list lets SeedDefaultData loop over Sensors without a null check.
            data.Sensors = new List<SensorSpec>();
        }
    }
}
