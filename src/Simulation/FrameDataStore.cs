/*
 * Buffers per-entity frame rows and writes them in batches to a separate frame database for each
 * scenario. The calls must come in order: BeginRecording deletes and reopens the scenario's frame
 * database, RecordFrame adds rows and writes once the buffer is large enough, and Flush writes the
 * rest and closes. After Flush nothing is written until BeginRecording runs again.
 */
using System.Text.Json;
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Simulation;

/// <summary>
/// 帧数据存储：把每帧实体快照缓冲后批量写入该想定自己的帧数据库（SimFrameRecord）。
/// </summary>
public class FrameDataStore
{
    /// <summary>缓冲达到该条数即写库，避免长仿真占用过多内存</summary>
    private const int BatchSize = 5000;

    private readonly DatabaseManager _dbManager;
    private readonly List<FrameRecord> _buffer = new();
    private SQLiteConnection? _db;
    private string _scenarioId = string.Empty;

    public FrameDataStore(DatabaseManager dbManager)
    {
        _dbManager = dbManager;
    }

    /// <summary>开始记录：删除该想定上一次的帧数据库，重新建库</summary>
    public void BeginRecording(string scenarioId)
    {
        _db?.Dispose();
        _buffer.Clear();
        _scenarioId = scenarioId;
        _dbManager.DeleteFrameDb(scenarioId);
        _db = _dbManager.OpenFrameDb(scenarioId);
    }

    public void RecordFrame(int frameIndex, float time, List<EntitySnapshot> snapshots)
    {
        foreach (var s in snapshots)
            _buffer.Add(new FrameRecord { FrameIndex = frameIndex, Timestamp = time, Snapshot = s });
        // Checked once per frame, so a batch can exceed 5000 by up to one frame's snapshots. With
        // 50 entities per frame, a write happens every 100 frames.
        if (_buffer.Count >= BatchSize) Write();
    }

    /// <summary>写入剩余缓冲并关闭帧数据库</summary>
    public void Flush()
    {
        Write();
        _db?.Dispose();
        _db = null;
    }

    private void Write()
    {
        // With no open database, the buffer is left untouched.
        if (_db == null) return;
        // InsertAll 在一个事务内写入
        _db.InsertAll(_buffer.Select(r => new SimFrameRecord
        {
            ScenarioId = _scenarioId,
            FrameIndex = r.FrameIndex,
            Timestamp = r.Timestamp,
            EntityType = (int)r.Snapshot.EntityType,
            EntityId = r.Snapshot.EntityId,
            PosX = r.Snapshot.PosX,
            PosY = r.Snapshot.PosY,
            PosZ = r.Snapshot.PosZ,
            StateData = JsonSerializer.Serialize(r.Snapshot),
        }));
        _buffer.Clear();
    }
}
