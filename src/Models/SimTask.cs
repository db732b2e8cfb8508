/*
 * Defines the simulation task record and its status values. Each task is keyed by a GUID and also
 * carries a task number that must be unique.
 */
using SQLite;

namespace CounterDrone.Core.Models;

public enum TaskStatus { Draft = 0, Configuring = 1, Completed = 2 }

[Table("SimTask")]
public class SimTask
{
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    [NotNull]
    public string Name { get; set; } = string.Empty;
    [Unique]
    public string TaskNumber { get; set; } = string.Empty;
    public int Status { get; set; } = (int)TaskStatus.Draft;
    public int CurrentStep { get; set; } = 1;
    public int TickRate { get; set; } = 20;
    /// <summary>
    /// Timestamps are round-trip UTC strings of equal length, so comparing them as text orders them
    /// by time. The repository's date search and ordering rely on this.
    /// </summary>
    public string CreatedAt { get; set; } = DateTime.UtcNow.ToString("o");
    public string UpdatedAt { get; set; } = DateTime.UtcNow.ToString("o");
}
