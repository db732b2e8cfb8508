/*
 * Supplies file-system locations; PlannerConfig.Load reads planner_config.json from the
 * GetDataRoot directory.
 */
namespace CounterDrone.Core
{
    /// <summary>
    /// 提供数据目录、主数据库、帧数据、模型与字体等路径。
    /// </summary>
    public interface IPathProvider
    {
        string GetDataRoot();
        string GetMainDbPath();
        string GetFramesDir();
        string GetModelsDir();
        string GetFontPath();
    }
}
