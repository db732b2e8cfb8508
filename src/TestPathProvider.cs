/*
 * TestPathProvider creates a root directory and fills it from the project's data folder. That
 * folder is found by walking up from the running assembly's location. It copies defaults.json,
 * planner_config.json and the top-level font files, overwriting any existing copies. The path
 * getters all resolve under the root. The frames, models and fonts getters create their
 * subdirectory on each call.
 */
using System.Reflection;

namespace CounterDrone.Core;

/// <summary>
/// Test/standalone path provider that stores data in a given directory.
/// </summary>
public class TestPathProvider : IPathProvider
{
    private readonly string _root;

    public TestPathProvider(string rootDir)
    {
        _root = rootDir;
        // The root is created before copying, so File.Copy always has an existing destination
        // directory.
        Directory.CreateDirectory(_root);
        CopyDataFiles();
    }

    private void CopyDataFiles()
    {
        string? dataDir = FindProjectDataDirectory();
        // When no data folder is found, nothing is copied, and the provider works with whatever
        // the root already holds.
        if (dataDir == null) return;

        foreach (var name in new[] { "defaults.json", "planner_config.json" })
        {
            string src = Path.Combine(dataDir, name);
            string dst = Path.Combine(_root, name);
            if (File.Exists(src)) File.Copy(src, dst, true);
        }

        string fontsSrc = Path.Combine(dataDir, "fonts");
        if (Directory.Exists(fontsSrc))
        {
            string fontsDst = Path.Combine(_root, "fonts");
            Directory.CreateDirectory(fontsDst);
            // Only files directly inside fonts are copied; subdirectories are ignored.
            foreach (string f in Directory.GetFiles(fontsSrc))
            {
                string target = Path.Combine(fontsDst, Path.GetFileName(f));
                if (File.Exists(f)) File.Copy(f, target, true);
            }
        }
    }

    public static string? FindProjectDataDirectory()
    {
        string? dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (dir == null) return null;
        // Ten passes check the assembly directory and up to nine of its parents. The loop stops
        // early once the filesystem root is passed.
        for (int i = 0; i < 10; i++)
        {
            if (File.Exists(Path.Combine(dir, "data/defaults.json")))
                return Path.Combine(dir, "data");
            dir = Path.GetDirectoryName(dir);
            if (dir == null) break;
        }
        return null;
    }

    public string GetDataRoot() => _root;
    public string GetMainDbPath() => Path.Combine(_root, "main.db");
    public string GetFramesDir() { string d = Path.Combine(_root, "frames"); Directory.CreateDirectory(d); return d; }
    public string GetModelsDir() { string d = Path.Combine(_root, "models"); Directory.CreateDirectory(d); return d; }
    /// <summary>
    /// This returns the expected font file path whether or not that file exists.
    /// </summary>
    public string GetFontPath() { string d = Path.Combine(_root, "fonts"); Directory.CreateDirectory(d); return Path.Combine(d, "CJK-Font.ttf"); }
}
