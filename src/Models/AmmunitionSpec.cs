/*
 * Describes one ammunition batch's shared release parameters as a row of the AmmunitionSpec table,
 * mapped by the SQLite library through its attributes. Properties with initializers start from
 * fixed values, for example a 50 kg/s source strength and a 30 s phase-2 duration. The remaining
 * numeric properties start at zero. Per-type two-phase parameters are stored as one JSON text
 * column, which starts as an empty JSON object.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace CounterDrone.Core.Models
{
    /// <summary>弹药组：每批发射弹药的统一参数</summary>
    [Table("AmmunitionSpec")]
    public class AmmunitionSpec
    {
        /// <summary>气溶胶类型</summary>
        public int AerosolType { get; set; }

        /// <summary>初始半径</summary>
        public double InitialRadius { get; set; }

        /// <summary>初始体积</summary>
        public double InitialVolume { get; set; }

        /// <summary>核心浓度</summary>
        public double CoreDensity { get; set; }

        /// <summary>边缘浓度</summary>
        public double EdgeDensity { get; set; }

        /// <summary>初始温度</summary>
        public double InitialTemperature { get; set; }

        /// <summary>浮力系数</summary>
        public double BuoyancyFactor { get; set; }

        /// <summary>有效浓度</summary>
        public double EffectiveConcentration { get; set; }

        /// <summary>最大半径</summary>
        public double MaxRadius { get; set; }

        /// <summary>最大持续时间</summary>
        public double MaxDuration { get; set; }

        /// <summary>
        /// Each new instance gets a fresh GUID string as its key, so a row inserted without
        /// assigning Id still has a unique key.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; } = Guid.NewGuid().ToString();
        /// <summary>弹药组名称（可选，用于管理）</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>施放源强 Q_gas (kg/s)</summary>
        public double SourceStrength { get; set; } = 50.0;

        /// <summary>气体扩散系数 k_d_base (m²/s)</summary>
        public double DispersionRateBase { get; set; } = 3.0;

        /// <summary>爆炸装药量 kg</summary>
        public double BurstChargeKg { get; set; } = 0.3;

        /// <summary>气体湍流扩散系数 k_perf (m²/s)</summary>
        public double TurbulentExpansionK { get; set; } = 5.0;

        /// <summary>Phase2 持续时间 (s)</summary>
        public double Phase2Duration { get; set; } = 30.0;

        /// <summary>TwoPhaseParams 序列化 JSON（爆炸参数可选，为空则使用默认值）</summary>
        public string ParticlesJson { get; set; } = "{}"; // 格式为 Dictionary<int, TwoPhaseParams>
    }
}
