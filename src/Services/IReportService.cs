/*
 * Builds a simulation report from a scenario's config, event list, final drone status text and
 * duration. Reports are then fetched, deleted, searched by keyword and date strings with paging,
 * and exported by format string as bytes or to a file.
 */
using System.Collections.Generic;
using System.Text.Json;
using CounterDrone.Core.Algorithms;
using CounterDrone.Core.Models;
using CounterDrone.Core.Reporting;
using CounterDrone.Core.Simulation;
using System.Text.Json.Serialization;

namespace CounterDrone.Core.Services
{
    public interface IReportService
    {
        SimulationReport Generate(string scenarioId, ScenarioConfig config,
            List<SimEvent> events, string finalDroneStatus, float duration);
        SimulationReport GetReport(string id);
        void DeleteReport(string id);
        PagedResult<SimulationReport> SearchReports(string keyword, string dateFrom, string dateTo, int page, int pageSize);
        byte[] ExportReport(string id, string format);
        string ExportToFile(string reportId, string outputDir, string format);
    }
}
