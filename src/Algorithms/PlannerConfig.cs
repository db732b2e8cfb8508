/*
 * Loads planner coefficients and thresholds from planner_config.json and throws on bad input
 * instead of returning a partial object. Load(IPathProvider) resolves the data directory and
 * passes it to Load(string). That overload checks the path, reads and deserializes the text, then
 * runs Validate, so any returned config has passed those range checks. Properties absent from the
 * JSON keep their initializers, so ExpansionFactor, TimingSafetyMargin and ReactionTime fall back
 * to 0.9, 1 and 5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Algorithms
{
    /// <summary>
    /// 规划器配置参数。
    /// 包含全局系数：DroneType 系数、动力类型与气溶胶类型匹配表（AmmoMatch）、
    /// CloudOverlapRatio 云团重叠比例，以及关键概率阈值等。
    /// Load 静态入口：从数据目录读取 planner_config.json，文件缺失或内容无效时抛出异常。
    /// </summary>
    public class PlannerConfig
    {
        /// <summary>
        /// Shared by every Load call. Enum keys and values such as DroneType or AerosolType are
        /// read as member names, and property names match regardless of letter case.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() },
            PropertyNameCaseInsensitive = true
        };

        private const string ConfigFileName = "planner_config.json";

        // ----- 外部系数表 -----

        /// <summary>
        /// 无人机类型战术系数。
        /// key = DroneType，value 为系数。
        /// </summary>
        public Dictionary<DroneType, float> TypeCoefficient { get; set; } = new Dictionary<DroneType, float>();

        /// <summary>
        /// 动力类型 → 气溶胶类型匹配表。
        /// </summary>
        public Dictionary<PowerType, AerosolType> AmmoMatch { get; set; } = new Dictionary<PowerType, AerosolType>();

        /// <summary>
        /// 相邻云团允许的最大重叠比例，取值 [0, 1)。
        /// </summary>
        public float CloudOverlapRatio { get; set; }

        // ----- 阈值参数 -----

        /// <summary>
        /// 整体毁伤概率达到该阈值才算规划成功，取值 (0, 1)。
        /// </summary>
        public float CriticalProbabilityThreshold { get; set; }

        /// <summary>
        /// 毁伤概率上限（如 0.98），取值 (0, 1]。
        /// </summary>
        public float MaxInterceptProbability { get; set; }

        /// <summary>
        /// 默认侦测精度，不小于 0。
        /// </summary>
        public float DefaultDetectionAccuracy { get; set; }

        /// <summary>
        /// 云团边缘扩张系数 k，取值 (0, 1]，默认 0.9。
        /// </summary>
        public float ExpansionFactor { get; set; } = 0.9f;

        /// <summary>
        /// 时序安全裕度（秒），默认 1s。
        /// </summary>
        public float TimingSafetyMargin { get; set; } = 1.0f;

        /// <summary>
        /// 反应/释放时间兜底（秒），默认 5s。
        /// </summary>
        public float ReactionTime { get; set; } = 5f;

        /// <summary>
        /// 从 dataRoot 目录加载配置。
        /// 文件不存在或反序列化失败均抛 FileNotFoundException / InvalidDataException，绝不静默回退默认值。
        /// </summary>
        public static PlannerConfig Load(string dataRoot)
        {
            // A null or empty directory is rejected before Path.Combine builds the file path.
            if (string.IsNullOrEmpty(dataRoot))
                throw new ArgumentException("dataRoot 不能为空", nameof(dataRoot));

            var path = Path.Combine(dataRoot, ConfigFileName);
            if (!File.Exists(path))
                throw new FileNotFoundException($"planner 配置文件不存在: {path}");

            // Malformed JSON makes the serializer throw JsonException, which is not caught here. A
            // document that is the literal null yields a null result, which the check below
            // reports as InvalidDataException.
            var json = File.ReadAllText(path);
            var cfg = JsonSerializer.Deserialize<PlannerConfig>(json, JsonOptions);
            if (cfg == null)
                throw new InvalidDataException($"planner 配置解析失败: {path}");

            // A file that parses but holds out-of-range values still throws here instead of being
            // returned.
            cfg.Validate();
            return cfg;
        }

        /// <summary>
        /// 从 IPathProvider 提供的数据目录加载配置。
        /// </summary>
        public static PlannerConfig Load(IPathProvider paths)
        {
            // A null provider and a provider whose GetDataRoot returns null both end in
            // ArgumentNullException. An empty string reaches the other overload and becomes
            // ArgumentException.
            var dataRoot = paths?.GetDataRoot() ?? throw new ArgumentNullException(nameof(paths));
            return Load(dataRoot);
        }

        /// <summary>
        /// 校验关键字段取值范围。任一不合法时抛 InvalidDataException。
        /// </summary>
        private void Validate()
        {
            // Half-open range: 0 and 0.5 pass, but 1.0 throws.
            if (CloudOverlapRatio < 0f || CloudOverlapRatio >= 1f)
                throw new InvalidDataException($"CloudOverlapRatio 必须在 [0, 1)，实际 {CloudOverlapRatio}");
            // Both ends are excluded, so the property default of 0 fails here; the JSON must
            // therefore supply this field.
            if (CriticalProbabilityThreshold <= 0f || CriticalProbabilityThreshold >= 1f)
                throw new InvalidDataException($"CriticalProbabilityThreshold 必须在 (0, 1)，实际 {CriticalProbabilityThreshold}");
            if (MaxInterceptProbability <= 0f || MaxInterceptProbability > 1f)
                throw new InvalidDataException($"MaxInterceptProbability 必须在 (0, 1]，实际 {MaxInterceptProbability}");
            // The dictionaries start non-null, but an explicit JSON null or {} replaces them, and
            // either case throws.
            if (TypeCoefficient == null || TypeCoefficient.Count == 0)
                throw new InvalidDataException("TypeCoefficient 不能为空");
            if (AmmoMatch == null || AmmoMatch.Count == 0)
                throw new InvalidDataException("AmmoMatch 不能为空");
            if (DefaultDetectionAccuracy < 0f)
                throw new InvalidDataException($"DefaultDetectionAccuracy 必须 >= 0，实际 {DefaultDetectionAccuracy}");
            if (ExpansionFactor <= 0f || ExpansionFactor > 1f)
                throw new InvalidDataException($"ExpansionFactor 必须在 (0, 1]，实际 {ExpansionFactor}");
            if (TimingSafetyMargin < 0f)
                throw new InvalidDataException($"TimingSafetyMargin 必须 >= 0，实际 {TimingSafetyMargin}");
        }
    }
}
