/*
 * Holds the runtime parameters of a fire unit. Defaults give one gun with one channel, a 5 s
 * cooldown, a 30 s ammo change and a muzzle velocity of 800.
 */
using CounterDrone.Core.Models;
using System.Collections.Generic;

namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 发射分队 (仿真运行时参数)
/// </summary>
public class FireUnit
{
    public string Id { get; set; } = string.Empty;
    public PlatformType Type { get; set; }
    public int GunCount { get; set; } = 1;
    public int ChannelsPerGun { get; set; } = 1;
    public float ChannelInterval { get; set; } = 1;
    public List<AerosolType> AmmoTypes { get; set; } = new();
    public float Cooldown { get; set; } = 5;
    public float AmmoChangeTime { get; set; } = 30;
    public float MuzzleVelocity { get; set; } = 800;
    public Vector3 Position { get; set; }
    /// <summary>
    /// This is derived on each read rather than stored: 3 guns × 2 channels gives 6 channels.
    /// </summary>
    public int TotalChannels => GunCount * ChannelsPerGun;
    public int TotalMunitions { get; set; }
    public float RadarRange { get; set; }
    public float EORange { get; set; }
    public float IRRange { get; set; }
    public float CruiseSpeed { get; set; }
    public float ReleaseAltitude { get; set; }
}
