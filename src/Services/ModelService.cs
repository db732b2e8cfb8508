/*
 * Manages metadata records for user-supplied 3D model files, stored through a model repository.
 * ImportModel validates a file on disk by name, extension and size, builds a ModelInfo from it and
 * inserts it. AddModel inserts caller-built metadata after filling in the Id and creation time.
 * Read and delete calls go straight to the repository. UpdateModel writes only when a record with
 * the model's Id already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using CounterDrone.Core.Models;
using CounterDrone.Core.Repository;

namespace CounterDrone.Core.Services
{
    /// <summary>
    /// 模型应用领域服务实现 — 《设计指导》§16.2.7.2
    /// 负责用户自定义模型的导入、校验和元数据管理（DES-FUNC-008）
    /// </summary>
    public class ModelService : IModelService
    {
        private readonly ModelRepository _repo;
        private readonly IPathProvider _paths;

        public ModelService(ModelRepository repo, IPathProvider paths)
        {
            _repo = repo;
            _paths = paths;
        }

        /// <summary>
        /// 导入三维模型文件，校验格式和大小，写入 SQLite 元数据
        /// </summary>
        public ModelInfo ImportModel(string filePath, string name)
        {
            // Short form of the import: entity type 0 and an empty description.
            return ImportModel(filePath, name, 0, "");
        }

        /// <summary>
        /// 导入三维模型文件（完整版本）
        /// </summary>
        public ModelInfo ImportModel(string filePath, string name, int entityType, string description)
        {
            // The name is checked before the file is touched, so a blank name fails even when the
            // path is also bad.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("模型名称不能为空");

            // 校验格式
            var ext = Path.GetExtension(filePath).ToLowerInvariant();
            // The extension is lowercased first, so "Model.FBX" passes. A path with no extension
            // yields an empty string and is rejected.
            if (ext != ".fbx" && ext != ".obj" && ext != ".stl" && ext != ".glb" && ext != ".gltf")
                throw new ArgumentException($"不支持的模型格式：{ext}");

            // 校验大小（≤ 500MB）
            var fileInfo = new FileInfo(filePath);
            // The limit is 500 × 1024 × 1024 = 524,288,000 bytes, which still fits in an int, and
            // a file of exactly that size is accepted. FileInfo.Length throws if the file does not
            // exist.
            if (fileInfo.Length > 500 * 1024 * 1024)
                throw new ArgumentException("模型文件大小超过 500MB 限制");

            // FileSize is stored in mebibytes as a double, so 10,485,760 bytes gives 10.0.
            // FilePath keeps the caller's path as given, and the file itself is not copied here.
            var modelInfo = new ModelInfo
            {
                Name = name,
                EntityType = entityType,
                Description = description,
                FilePath = filePath,
                FileSize = fileInfo.Length / (1024.0 * 1024.0),
            };

            _repo.Insert(modelInfo);
            return modelInfo;
        }

        /// <summary>
        /// 添加模型元数据到数据库
        /// </summary>
        public ModelInfo AddModel(ModelInfo model)
        {
            if (string.IsNullOrWhiteSpace(model.Name))
                throw new ArgumentException("模型名称不能为空");

            // Only a null or empty Id is replaced with a new GUID string; an Id supplied by the
            // caller is kept.
            if (string.IsNullOrEmpty(model.Id))
                model.Id = Guid.NewGuid().ToString();

            // CreatedAt is always overwritten with the current UTC time in round-trip ("o")
            // format, whatever the caller had set.
            model.CreatedAt = DateTime.UtcNow.ToString("o");
            _repo.Insert(model);
            return model;
        }

        /// <summary>
        /// 删除模型数据库记录
        /// </summary>
        public void DeleteModel(string id)
        {
            // Removes only the database record; this code leaves any model file on disk untouched.
            _repo.Delete(id);
        }

        /// <summary>
        /// 获取所有模型列表
        /// </summary>
        public List<ModelInfo> GetAllModels()
        {
            return _repo.GetAll();
        }

        /// <summary>
        /// 按 ID 获取模型
        /// </summary>
        public ModelInfo? GetModel(string id)
        {
            return _repo.GetById(id);
        }

        /// <summary>
        /// 更新模型元数据
        /// </summary>
        public ModelInfo UpdateModel(ModelInfo model)
        {
            // Unlike the Save methods in DataService, updating an unknown Id throws an
            // ArgumentException instead of inserting a new record.
            var existing = _repo.GetById(model.Id);
            if (existing == null)
                throw new ArgumentException($"模型 {model.Id} 不存在");

            _repo.Update(model);
            return model;
        }
    }
}
