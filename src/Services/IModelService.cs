/*
 * Keeps a registry of model records. Files are imported under a name, optionally with an integer
 * entity type and a description, or records are added directly. Records are then listed, fetched,
 * updated and deleted, with lookup and deletion by string id.
 */
using System.Collections.Generic;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Services
{
    public interface IModelService
    {
        /// <summary>导入模型文件。</summary>
        ModelInfo ImportModel(string filePath, string name);

        /// <summary>带实体类型、描述的导入。</summary>
        ModelInfo ImportModel(string filePath, string name, int entityType, string description);

        /// <summary>添加模型记录。</summary>
        ModelInfo AddModel(ModelInfo model);

        /// <summary>删除模型。</summary>
        void DeleteModel(string id);

        /// <summary>获取所有模型。</summary>
        List<ModelInfo> GetAllModels();

        /// <summary>获取单个模型详情。</summary>
        ModelInfo GetModel(string id);

        /// <summary>更新模型属性。</summary>
        ModelInfo UpdateModel(ModelInfo model);
    }
}
