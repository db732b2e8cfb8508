using SQLite;
using System;

namespace CounterDrone.Core.Models;

/// <summary>
/// 模型文件上传管理 (v1.0 数据库字段设计 2.2.6)
///
/// 存储 FBX/OBJ 格式的 3D 模型文件元数据, 与 DroneSpec.ModelId /
/// LaunchPlatformSpec.ModelId / FireUnitSpec.ModelId 关联.
/// 实体类型: 无人机(0) / 发射装备(1) / 发射分队(2) / 发射车辆(3) / 干扰机(4)
/// </summary>
[Table("ModelInfo")]
public class ModelInfo
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [NotNull]
    public string Name { get; set; } = string.Empty;       // 原始文件名
    /// <summary>
    /// These codes must match the entity type list in the summary. They are not the same codes as
    /// SimFrameRecord.EntityType.
    /// </summary>
    public int EntityType { get; set; }                    // 0=Drone, 1=LaunchPlatform, 2=FireUnit, 3=Vehicle, 4=Jammer
    public string Description { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;   // 服务器存储路径
    public double FileSize { get; set; }                    // 文件大小 (bytes)
    public string PreviewPath { get; set; } = string.Empty; // 预览图路径
    public bool HasHighResTexture { get; set; }
    public string CreatedAt { get; set; } = DateTime.UtcNow.ToString("o");
}
