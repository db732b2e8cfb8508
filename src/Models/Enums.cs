/*
 * Enumerations shared by models, planner and simulation. Each underlying integer follows
 * declaration order from zero, so inserting or reordering members changes the integers those
 * members convert to. PlannerConfig's JSON, by contrast, reads these enums by member name.
 */
namespace CounterDrone.Core.Models
{
    public enum AerosolType
    {
        InertGas,
        ActiveMaterial,
        ActiveFuel,
    }

    public enum ConfigSource
    {
        Manual,
        Algorithm,
    }

    /// <summary>
    /// IDamageModel.GetDamageStage maps accumulated damage to one of these four members.
    /// </summary>
    public enum DamageStage
    {
        Normal,
        EngineAnomaly,
        AttitudeLoss,
        Destroyed,
    }

    /// <summary>
    /// Keys of PlannerConfig.TypeCoefficient, and a parameter of every IDamageModel method.
    /// </summary>
    public enum DroneType
    {
        Rotor,
        FixedWing,
        HighSpeed,
    }

    public enum EntityType
    {
        Drone,
        Platform,
        DetectionEquip,
        Cloud,
        Munition,
    }

    public enum EquipmentRole
    {
        Detection,
        LaunchPlatform,
    }

    public enum FormationMode
    {
        Single,
        Formation,
        Swarm,
    }

    public enum InterceptResult
    {
        Success,
        Partial,
        Failed,
    }

    public enum PlatformType
    {
        AirBased,
        GroundBased,
    }

    public enum PositionMode
    {
        PointSelect,
        ManualInput,
        AlgorithmRecommended,
    }

    /// <summary>
    /// Keys of PlannerConfig.AmmoMatch, whose values are AerosolType members.
    /// </summary>
    public enum PowerType
    {
        Electric,
        Piston,
        Jet,
    }

    public enum ReleaseMode
    {
        Single,
        Continuous,
        Pulse,
    }

    public enum ScenarioStatus
    {
        Draft,
        Configuring,
        Completed,
    }

    public enum SceneType
    {
        Urban,
        Plain,
        Mountain,
        Coast,
    }

    public enum SensorType
    {
        Radar,
        EO,
        IR,
    }

    public enum SimEventType
    {
        TargetDetected,
        MunitionLaunched,
        CloudGenerated,
        DroneEnteredCloud,
        DroneDestroyed,
        DroneReachedTarget,
        ZoneIntruded,
        WaypointReached,
        SimulationEnd,
        PlanningFailed,
    }

    public enum TriggerMode
    {
        Time,
        Area,
        Manual,
    }

    public enum WeatherType
    {
        Sunny,
        Overcast,
        Fog,
        Rain,
        Night,
    }

    /// <summary>
    /// Passed to ICloudDispersionModel.Tick together with a wind speed.
    /// </summary>
    public enum WindDirection
    {
        N,
        NE,
        E,
        SE,
        S,
        SW,
        W,
        NW,
    }
}
