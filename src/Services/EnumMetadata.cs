/*
 * Holds display metadata for enums. Each EnumItem pairs an enum's integer value with its C# name
 * and a Chinese name. EnumMetadata keeps one list of such items per enum kind, thirteen lists in
 * all.
 */
using System.Collections.Generic;

namespace CounterDrone.Core.Services
{
    /// <summary>
    /// 枚举项元数据
    /// </summary>
    public class EnumItem
    {
        /// <summary>枚举值</summary>
        public int Value { get; set; }
        /// <summary>枚举名称（C# 英文名）</summary>
        public string Name { get; set; } = "";
        /// <summary>中文名称</summary>
        public string ChineseName { get; set; } = "";
    }

    /// <summary>
    /// 所有枚举的元数据集合
    /// </summary>
    public class EnumMetadata
    {
        /// <summary>
        /// Every list starts empty rather than null, so a reader can iterate any of them without a
        /// null check unless a setter assigns null. Nothing here fills the lists or checks that
        /// values are unique.
        /// </summary>
        public List<EnumItem> DroneType { get; set; } = new();
        public List<EnumItem> PowerType { get; set; } = new();
        public List<EnumItem> PlatformType { get; set; } = new();
        public List<EnumItem> AerosolType { get; set; } = new();
        public List<EnumItem> WeatherType { get; set; } = new();
        public List<EnumItem> WindDirection { get; set; } = new();
        public List<EnumItem> SceneType { get; set; } = new();
        public List<EnumItem> FormationMode { get; set; } = new();
        public List<EnumItem> TriggerMode { get; set; } = new();
        public List<EnumItem> ReleaseMode { get; set; } = new();
        public List<EnumItem> EquipmentRole { get; set; } = new();
        public List<EnumItem> EntityType { get; set; } = new();
        public List<EnumItem> SensorType { get; set; } = new();
    }
}
