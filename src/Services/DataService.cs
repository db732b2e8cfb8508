/*
 * Routes equipment-data operations for ammunition, fire units, drones, sensors, environments,
 * formation templates and route templates to one repository per kind. Each kind gets the same four
 * operations: list all, fetch by id, save and delete. All of them except save forward straight to
 * the matching repository. Save first looks up the spec's Id and then either updates the existing
 * record or inserts a new one, so callers never choose between insert and update. The only state
 * is the seven repository references fixed at construction.
 */
using System.Collections.Generic;
using System.Text.Json;
using CounterDrone.Core.Models;
using CounterDrone.Core.Repository;

namespace CounterDrone.Core.Services
{
    /// <summary>
    /// 数据服务实现
    /// 负责装备数据的 CRUD 操作
    /// </summary>
    public class DataService : IDataService
    {
        /// <summary>
        /// Each repository serves exactly one record kind. The fields are readonly, so the service
        /// always talks to the instances it was built with.
        /// </summary>
        private readonly AmmunitionSpecRepository _ammoRepo;
        private readonly FireUnitSpecRepository _fireUnitRepo;
        private readonly DroneSpecRepository _droneRepo;
        private readonly SensorSpecRepository _sensorRepo;
        private readonly EnvironmentSpecRepository _envRepo;
        private readonly FormationTemplateRepository _formationRepo;
        private readonly RouteTemplateRepository _routeRepo;

        /// <summary>
        /// No argument is checked here, so a null repository surfaces only when one of its kind's
        /// operations runs and dereferences it.
        /// </summary>
        public DataService(
            AmmunitionSpecRepository ammoRepo,
            FireUnitSpecRepository fireUnitRepo,
            DroneSpecRepository droneRepo,
            SensorSpecRepository sensorRepo,
            EnvironmentSpecRepository envRepo,
            FormationTemplateRepository formationRepo,
            RouteTemplateRepository routeRepo)
        {
            _ammoRepo = ammoRepo;
            _fireUnitRepo = fireUnitRepo;
            _droneRepo = droneRepo;
            _sensorRepo = sensorRepo;
            _envRepo = envRepo;
            _formationRepo = formationRepo;
            _routeRepo = routeRepo;
        }

        // ==================== 弹药 ====================
        public List<AmmunitionSpec> GetAllAmmo() => _ammoRepo.GetAll();

        /// <summary>
        /// Returns null when the repository finds no record under this id, which the nullable
        /// return type allows for.
        /// </summary>
        public AmmunitionSpec? GetAmmo(string id) => _ammoRepo.GetById(id);

        public void SaveAmmo(AmmunitionSpec spec)
        {
            // Upsert keyed on spec.Id: if a record is found under that Id it is updated, otherwise
            // the spec is inserted. Saving two specs with the same Id therefore makes the second
            // save an Update rather than a second Insert.
            if (_ammoRepo.GetById(spec.Id) != null)
                _ammoRepo.Update(spec);
            else
                _ammoRepo.Insert(spec);
        }

        /// <summary>
        /// The id is passed through with no existence check here, so what happens for an unknown id
        /// is up to the repository.
        /// </summary>
        public void DeleteAmmo(string id) => _ammoRepo.Delete(id);

        // ==================== 发射系统 ====================
        public List<FireUnitSpec> GetAllFireUnits() => _fireUnitRepo.GetAll();

        public FireUnitSpec? GetFireUnit(string id) => _fireUnitRepo.GetById(id);

        public void SaveFireUnit(FireUnitSpec spec)
        {
            // Same lookup-then-write rule as for ammunition: an existing Id means Update, an
            // unknown Id means Insert.
            if (_fireUnitRepo.GetById(spec.Id) != null)
                _fireUnitRepo.Update(spec);
            else
                _fireUnitRepo.Insert(spec);
        }

        public void DeleteFireUnit(string id) => _fireUnitRepo.Delete(id);

        // ==================== 无人机 ====================
        public List<DroneSpec> GetAllDrones() => _droneRepo.GetAll();

        public DroneSpec? GetDrone(string id) => _droneRepo.GetById(id);

        public void SaveDrone(DroneSpec spec)
        {
            // Drones follow the same upsert; the decision rests only on whether GetById returns a
            // record for spec.Id.
            if (_droneRepo.GetById(spec.Id) != null)
                _droneRepo.Update(spec);
            else
                _droneRepo.Insert(spec);
        }

        public void DeleteDrone(string id) => _droneRepo.Delete(id);

        // ==================== 传感器 ====================
        public List<SensorSpec> GetAllSensors() => _sensorRepo.GetAll();

        public SensorSpec? GetSensor(string id) => _sensorRepo.GetById(id);

        public void SaveSensor(SensorSpec spec)
        {
            // Sensors use the same lookup-then-write sequence, costing one read before every
            // write.
            if (_sensorRepo.GetById(spec.Id) != null)
                _sensorRepo.Update(spec);
            else
                _sensorRepo.Insert(spec);
        }

        public void DeleteSensor(string id) => _sensorRepo.Delete(id);

        // ==================== 环境 ====================
        public List<EnvironmentSpec> GetAllEnvironments() => _envRepo.GetAll();

        public EnvironmentSpec? GetEnvironment(string id) => _envRepo.GetById(id);

        public void SaveEnvironment(EnvironmentSpec spec)
        {
            // Environments follow the same rule: update when the Id is already stored, insert
            // otherwise.
            if (_envRepo.GetById(spec.Id) != null)
                _envRepo.Update(spec);
            else
                _envRepo.Insert(spec);
        }

        public void DeleteEnvironment(string id) => _envRepo.Delete(id);

        // ==================== 编队模板 ====================
        public List<FormationTemplate> GetAllFormations() => _formationRepo.GetAll();

        public FormationTemplate? GetFormation(string id) => _formationRepo.GetById(id);

        public void SaveFormation(FormationTemplate spec)
        {
            // Formation templates use the same upsert even though the parameter keeps the name
            // spec.
            if (_formationRepo.GetById(spec.Id) != null)
                _formationRepo.Update(spec);
            else
                _formationRepo.Insert(spec);
        }

        public void DeleteFormation(string id) => _formationRepo.Delete(id);

        // ==================== 路线模板 ====================
        public List<RouteTemplate> GetAllRoutes() => _routeRepo.GetAll();

        public RouteTemplate? GetRoute(string id) => _routeRepo.GetById(id);

        public void SaveRoute(RouteTemplate spec)
        {
            // Route templates are the last of the seven kinds. Adding a kind means adding a
            // repository field, a constructor parameter and four methods shaped like these.
            if (_routeRepo.GetById(spec.Id) != null)
                _routeRepo.Update(spec);
            else
                _routeRepo.Insert(spec);
        }

        public void DeleteRoute(string id) => _routeRepo.Delete(id);
    }
}
