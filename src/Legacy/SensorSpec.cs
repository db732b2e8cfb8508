/*
 * Describes a detection sensor preset in the SensorSpec table and builds a one-unit role-0
 * EquipmentDeployment at a given position. Any range or accuracy that is not positive becomes
 * null, and the elevation and altitude limits are copied unchanged.
 */
using CounterDrone.Core.Models;
using SQLite;

namespace CounterDrone.Core.Legacy;

[Table("SensorSpec")]
public class SensorSpec
{
    [PrimaryKey]
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public double RadarRange { get; set; }
    public double EORange { get; set; }
    public double IRRange { get; set; }
    /// <summary>
    /// Accuracy starts at 50, so a spec created in code gives DetectionAccuracy 50 unless it is set
    /// to 0 or below, which maps to null.
    /// </summary>
    public double Accuracy { get; set; } = 50;
    public double? MinElevation { get; set; }
    public double? MaxElevation { get; set; }
    public double? MinDetectAlt { get; set; }
    public double? MaxDetectAlt { get; set; }

    public EquipmentDeployment ToEquipmentDeployment(double posX, double posY, double posZ)
    {
        // Role 0 marks a detection device. Platform, ammunition and firing fields keep the
        // EquipmentDeployment defaults, which include Cooldown 5.0.
        var d = new EquipmentDeployment
        {
            EquipmentRole = 0, Quantity = 1, PositionX = posX, PositionY = posY, PositionZ = posZ
        };
        d.RadarRange = RadarRange > 0 ? RadarRange : null;
        d.EORange = EORange > 0 ? EORange : null;
        d.IRRange = IRRange > 0 ? IRRange : null;
        d.DetectionAccuracy = Accuracy > 0 ? Accuracy : null;
        d.MinElevation = MinElevation;
        d.MaxElevation = MaxElevation;
        d.MinDetectAlt = MinDetectAlt;
        d.MaxDetectAlt = MaxDetectAlt;
        return d;
    }
}
