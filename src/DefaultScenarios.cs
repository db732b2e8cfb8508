/*
 * Seed deletes the earlier demo scenarios and then builds six new ones. Each private helper calls
 * CreateScenario first, because the returned Id keys every later save. It then stores a scene, a
 * drone, a route, a fire-unit deployment and a cloud dispersal, and some helpers add a control
 * zone or a detection sensor. Every helper ends with UpdateStep(sc.Id, 5). Environments, drones,
 * formations, routes and fire units are fetched from DefaultData with First, so a missing id
 * throws InvalidOperationException. Sensors use FirstOrDefault, so a missing sensor is simply
 * skipped.
 */
using CounterDrone.Core.Models;
using CounterDrone.Core.Services;

namespace CounterDrone.Core;

/// <summary>
/// Replaces the demo scenarios with a fresh set of default demo scenarios.
/// </summary>
public static class DefaultScenarios
{
    public static void Seed(IScenarioService scenario, DefaultData d)
    {
        // Every earlier demo is deleted in one page; only names that start with "[Demo]" count as
        // demos, so a user scenario that merely mentions it is kept.
        var existingDemos = scenario.SearchScenarios("[Demo]", null, null, 1, int.MaxValue);
        // When the search finds nothing, the deletion loop is skipped entirely.
        if (existingDemos.TotalCount > 0)
            foreach (var s in existingDemos.Items.Where(s => s.Name.StartsWith("[Demo]")))
                scenario.DeleteScenario(s.Id);

        // The deletion runs before any creation, so the demos made below are never removed by this
        // call.
        SeedNoDefense(scenario, d);
        SeedZoneIntrusion(scenario, d);
        SeedPistonWindy(scenario, d);
        SeedJetActiveMaterial(scenario, d);
        SeedAirBasedWindy(scenario, d);
        Seed3DronesAirBased(scenario, d);
    }

    /// <summary>
    /// Looks up a named route and converts it to waypoints at the given speed; First throws if no
    /// route has that id.
    /// </summary>
    static List<Waypoint> RouteWaypoints(string routeId, double speed, DefaultData d)
        => d.Routes.First(r => r.Id == routeId).ToWaypoints(speed);

    static void SeedNoDefense(IScenarioService s, DefaultData d)
    {
        // The description is passed as an empty string.
        var sc = s.CreateScenario("[Demo] 无防御-无人机抵达目标", "");
        s.SaveScene(sc.Id,
            d.Environments.First(w => w.Id == "sunny-calm").ToCombatScene());
        s.SaveScenarioDrone(sc.Id,
            d.Drones.First(p => p.Id == "shahed").ToScenarioDrone("default"));
        s.SaveRoute(sc.Id, "default",
            d.Formations.First(f => f.Id == "single").ToRoutePlan(),
            RouteWaypoints("3km-h400", 600d, d));
        s.SaveCloudDispersal(sc.Id, new CloudDispersal());
        // An empty deployment means the scenario has no fire units. The cloud dispersal saved
        // above keeps its default settings.
        s.SaveDeployment(sc.Id, []);
        // Every helper finishes by setting the step to 5 after all its parts are saved.
        s.UpdateStep(sc.Id, 5);
    }

    static void SeedZoneIntrusion(IScenarioService s, DefaultData d)
    {
        var sc = s.CreateScenario("[Demo] 管控区域侵入", "");
        s.SaveScene(sc.Id,
            d.Environments.First(w => w.Id == "sunny-calm").ToCombatScene());
        s.SaveScenarioDrone(sc.Id,
            d.Drones.First(p => p.Id == "electric-scout").ToScenarioDrone("default"));
        s.SaveRoute(sc.Id, "default",
            d.Formations.First(f => f.Id == "single").ToRoutePlan(),
            RouteWaypoints("3km-h300", 300d, d));
        s.SaveCloudDispersal(sc.Id, new CloudDispersal());
        s.SaveDeployment(sc.Id, []);
        s.SaveControlZones(sc.Id, [
            new ControlZone
            {
                // The polygon is a 600 by 400 rectangle spanning X 1200 to 1800 and Z -200 to 200.
                // ControlZoneEntity tests X and Z against this outline and Y against the 0 to 1000
                // altitude bounds.
                Name = "禁飞区",
                VerticesJson = """[{"X":1200,"Y":0,"Z":-200},{"X":1800,"Y":0,"Z":-200},{"X":1800,"Y":0,"Z":200},{"X":1200,"Y":0,"Z":200}]""",
                MinAltitude = 0, MaxAltitude = 1000,
            }
        ]);
        s.UpdateStep(sc.Id, 5);
    }

    static void SeedPistonWindy(IScenarioService s, DefaultData d)
    {
        var sc = s.CreateScenario("[Demo] 活塞拦截-西风5ms", "");
        // The calm default scene is changed in memory before SaveScene. Saving it first would
        // store the scene without the 5 m/s wind.
        var scene = d.Environments.First(w => w.Id == "sunny-calm").ToCombatScene();
        scene.WindSpeed = 5d; scene.WindDirection = (int)WindDirection.W;
        s.SaveScene(sc.Id, scene);
        s.SaveScenarioDrone(sc.Id, d.Drones.First(p => p.Id == "shahed").ToScenarioDrone("default"));
        // The route is a straight run along X from 6600 to 0 at height Y 500 and speed 200.
        s.SaveRoute(sc.Id, "default",
            d.Formations.First(f => f.Id == "single").ToRoutePlan(),
            [new Waypoint { PosX = 6600, PosY = 500, PosZ = 0, Speed = 200 },
             new Waypoint { PosX = 0, PosY = 500, PosZ = 0, Speed = 200 }]);
        // One inert-gas unit is placed at (0, 0, 50), the same position given to the sensor below.
        s.SaveDeployment(sc.Id, [d.FireUnits.First(f => f.Id == "ground-light").ToScenarioUnit(AerosolType.InertGas, 1, 0, 0, 50)]);
        // Detection equipment may be absent from an older defaults file; the demo then has no
        // sensor.
        if (d.Sensors.FirstOrDefault(sn => sn.Id == "radar-sr") is { } sensor)
            s.AddDetection(sc.Id, sensor.ToScenarioUnit(0, 0, 50));
        // The aerosol type matches the deployed unit. DisperseHeight 500 equals the route's Y
        // height of 500.
        s.SaveCloudDispersal(sc.Id, new CloudDispersal { AerosolType = (int)AerosolType.InertGas, DisperseHeight = 500d });
        s.UpdateStep(sc.Id, 5);
    }

    static void SeedJetActiveMaterial(IScenarioService s, DefaultData d)
    {
        var sc = s.CreateScenario("[Demo] 喷气式拦截-活性材料", "");
        s.SaveScene(sc.Id, d.Environments.First(w => w.Id == "sunny-calm").ToCombatScene());
        s.SaveScenarioDrone(sc.Id, d.Drones.First(p => p.Id == "cruise-missile").ToScenarioDrone("default"));
        s.SaveRoute(sc.Id, "default",
            d.Formations.First(f => f.Id == "single").ToRoutePlan(),
            [new Waypoint { PosX = 18000, PosY = 500, PosZ = 0, Speed = 200 },
             new Waypoint { PosX = 0, PosY = 500, PosZ = 0, Speed = 200 }]);
        // This follows the piston demo, but uses active material, a longer 18000 run and a
        // different fire unit and sensor.
        s.SaveDeployment(sc.Id, [d.FireUnits.First(f => f.Id == "ground-standard").ToScenarioUnit(AerosolType.ActiveMaterial, 1, 0, 0, 50)]);
        if (d.Sensors.FirstOrDefault(sn => sn.Id == "radar-mr") is { } sensor)
            s.AddDetection(sc.Id, sensor.ToScenarioUnit(0, 0, 50));
        s.SaveCloudDispersal(sc.Id, new CloudDispersal { AerosolType = (int)AerosolType.ActiveMaterial, DisperseHeight = 500d });
        s.UpdateStep(sc.Id, 5);
    }

    static void SeedAirBasedWindy(IScenarioService s, DefaultData d)
    {
        var sc = s.CreateScenario("[Demo] 空基拦截-东风5ms", "");
        var scene = d.Environments.First(w => w.Id == "sunny-calm").ToCombatScene();
        scene.WindSpeed = 5d; scene.WindDirection = (int)WindDirection.E;
        s.SaveScene(sc.Id, scene);
        s.SaveScenarioDrone(sc.Id, d.Drones.First(p => p.Id == "shahed").ToScenarioDrone("default"));
        s.SaveRoute(sc.Id, "default",
            d.Formations.First(f => f.Id == "single").ToRoutePlan(),
            [new Waypoint { PosX = 9500, PosY = 500, PosZ = 0, Speed = 200 },
             new Waypoint { PosX = 0, PosY = 500, PosZ = 0, Speed = 200 }]);
        // ToScenarioUnit takes the count and then the X, Y, Z position: this unit stands at
        // (5000, 1000, 0), the same position as the sensor below.
        s.SaveDeployment(sc.Id, [d.FireUnits.First(f => f.Id == "air-standard").ToScenarioUnit(AerosolType.InertGas, 3, 5000, 1000, 0)]);
        if (d.Sensors.FirstOrDefault(sn => sn.Id == "eo-station") is { } sensor)
            s.AddDetection(sc.Id, sensor.ToScenarioUnit(5000, 1000, 0));
        s.SaveCloudDispersal(sc.Id, new CloudDispersal { AerosolType = (int)AerosolType.InertGas, DisperseHeight = 500d });
        s.UpdateStep(sc.Id, 5);
    }

    static void Seed3DronesAirBased(IScenarioService s, DefaultData d)
    {
        var sc = s.CreateScenario("[Demo] 3架空基编队拦截", "");
        var scene = d.Environments.First(w => w.Id == "sunny-calm").ToCombatScene();
        scene.WindSpeed = 5d; scene.WindDirection = (int)WindDirection.E;
        s.SaveScene(sc.Id, scene);
        var drone = d.Drones.First(p => p.Id == "shahed").ToScenarioDrone("default");
        // Quantity must be set before SaveScenarioDrone, because only the saved object is stored.
        // The "line-3" formation below is paired with these three drones.
        drone.Quantity = 3;
        s.SaveScenarioDrone(sc.Id, drone);
        s.SaveRoute(sc.Id, "default",
            d.Formations.First(f => f.Id == "line-3").ToRoutePlan(),
            [new Waypoint { PosX = 10000, PosY = 500, PosZ = 0, Speed = 200 },
             new Waypoint { PosX = 0, PosY = 500, PosZ = 0, Speed = 200 }]);
        // Three single air units are spaced 300 apart along X, at 5000, 5300 and 5600. The first
        // one shares the sensor's position.
        s.SaveDeployment(sc.Id, [
            d.FireUnits.First(f => f.Id == "air-standard").ToScenarioUnit(AerosolType.InertGas, 1, 5000, 1000, 0),
            d.FireUnits.First(f => f.Id == "air-standard").ToScenarioUnit(AerosolType.InertGas, 1, 5300, 1000, 0),
            d.FireUnits.First(f => f.Id == "air-standard").ToScenarioUnit(AerosolType.InertGas, 1, 5600, 1000, 0),
        ]);
        if (d.Sensors.FirstOrDefault(sn => sn.Id == "eo-station") is { } sensor)
            s.AddDetection(sc.Id, sensor.ToScenarioUnit(5000, 1000, 0));
        s.SaveCloudDispersal(sc.Id, new CloudDispersal { AerosolType = (int)AerosolType.InertGas, DisperseHeight = 500d });
        s.UpdateStep(sc.Id, 5);
    }
}
