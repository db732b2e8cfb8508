/*
 * Describes an interception fire unit preset stored in the FireUnitSpec table and turns it into a
 * role-1 EquipmentDeployment for a given aerosol type, unit count and position. Speeds, release
 * altitude and sensor ranges that are zero or negative become null in the deployment, while
 * elevation and detection-altitude limits pass through unchanged.
 */
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Legacy;

[Table("FireUnitSpec")]
public class FireUnitSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int PlatformType { get; set; }
    public double MuzzleVelocity { get; set; }
    public double CruiseSpeed { get; set; }
    public double ReleaseAltitude { get; set; }
    public int GunCount { get; set; } = 1;
    public int ChannelsPerGun { get; set; } = 1;
    public double ChannelInterval { get; set; } = 1.0;
    public double Cooldown { get; set; } = 5.0;
    public double AmmoChangeTime { get; set; } = 30.0;
    public double RadarRange { get; set; }
    public double EORange { get; set; }
    public double IRRange { get; set; }
    public double? MinElevation { get; set; }
    public double? MaxElevation { get; set; }
    public double? MinDetectAlt { get; set; }
    public double? MaxDetectAlt { get; set; }

    /// <summary>
    /// Marked Ignore, so this list is not a column and starts empty. ToEquipmentDeployment does not
    /// read it and takes the ammunition type as a parameter instead.
    /// </summary>
    [Ignore]
    public List<int> AmmoTypes { get; set; } = new();

    public EquipmentDeployment ToEquipmentDeployment(AerosolType ammoType, int quantity, double posX, double posY, double posZ)
    {
        // MunitionCount is the total number of channels across all units. For example, 2 guns with
        // 4 channels each and a quantity of 3 give 24.
        var d = new EquipmentDeployment
        {
            EquipmentRole = 1, PlatformType = PlatformType, Quantity = quantity,
            PositionX = posX, PositionY = posY, PositionZ = posZ,
            AerosolType = (int)ammoType, MunitionCount = GunCount * ChannelsPerGun * quantity,
            GunCount = GunCount, ChannelsPerGun = ChannelsPerGun, ChannelInterval = ChannelInterval,
            Cooldown = Cooldown
        };
        // A value of zero or less is treated as not set and stored as null rather than 0.
        d.MuzzleVelocity = MuzzleVelocity > 0 ? MuzzleVelocity : null;
        d.CruiseSpeed = CruiseSpeed > 0 ? CruiseSpeed : null;
        d.ReleaseAltitude = ReleaseAltitude > 0 ? ReleaseAltitude : null;
        d.RadarRange = RadarRange > 0 ? RadarRange : null;
        d.EORange = EORange > 0 ? EORange : null;
        d.IRRange = IRRange > 0 ? IRRange : null;
        // The nullable limits are copied as they are, so null stays null and zero stays zero.
        d.MinElevation = MinElevation;
        d.MaxElevation = MaxElevation;
        d.MinDetectAlt = MinDetectAlt;
        d.MaxDetectAlt = MaxDetectAlt;
        return d;
    }
}
