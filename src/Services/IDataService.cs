/*
 * Persistence contract for seven parameter libraries: ammunition, fire units, drones, sensors,
 * environments, formations and routes. Each one follows the same shape: GetAll returns a list,
 * while Get, Save and Delete work on a single record or on a string id. Callers can swap entity
 * types without learning a new pattern.
 */
using System.Collections.Generic;
using SQLite;
using CounterDrone.Core.Models;

namespace CounterDrone.Core.Services
{
    public interface IDataService
    {
        // ── 弹药参数 (AmmunitionSpec)
        List<AmmunitionSpec> GetAllAmmo();
        AmmunitionSpec GetAmmo(string id);
        void SaveAmmo(AmmunitionSpec spec);
        void DeleteAmmo(string id);

        // ── 火力单元 (FireUnitSpec)
        List<FireUnitSpec> GetAllFireUnits();
        FireUnitSpec GetFireUnit(string id);
        void SaveFireUnit(FireUnitSpec spec);
        void DeleteFireUnit(string id);

        // ── 无人机类型 (DroneSpec)
        List<DroneSpec> GetAllDrones();
        DroneSpec GetDrone(string id);
        void SaveDrone(DroneSpec spec);
        void DeleteDrone(string id);

        // ── 探测设备 (SensorSpec)
        List<SensorSpec> GetAllSensors();
        SensorSpec GetSensor(string id);
        void SaveSensor(SensorSpec spec);
        void DeleteSensor(string id);

        // ── 环境参数 (EnvironmentSpec)
        List<EnvironmentSpec> GetAllEnvironments();
        EnvironmentSpec GetEnvironment(string id);
        void SaveEnvironment(EnvironmentSpec spec);
        void DeleteEnvironment(string id);

        // ── 编队模板 FormationTemplate
        List<FormationTemplate> GetAllFormations();
        FormationTemplate GetFormation(string id);
        void SaveFormation(FormationTemplate spec);
        void DeleteFormation(string id);

        // ── 航路模板 RouteTemplate
        List<RouteTemplate> GetAllRoutes();
        /// <summary>
        /// RouteTemplate here is a library entry, separate from the per-scenario RoutePlan and
        /// waypoints that IScenarioService saves.
        /// </summary>
        RouteTemplate GetRoute(string id);
        void SaveRoute(RouteTemplate spec);
        void DeleteRoute(string id);
    }
}
