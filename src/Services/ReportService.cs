/*
 * Builds simulation reports from event lists, stores them in SQLite, searches them with paging,
 * and exports them as Markdown or PDF. Generate counts outcome events, has the report generator
 * produce the result and structured data, stores both the rendered Markdown and the
 * JSON-serialized data, then writes a Markdown file under the data root's reports folder.
 * ExportReport returns the stored Markdown directly, or deserializes the JSON to render a PDF. The
 * PDF template is created on the first PDF export and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using SQLite;
using CounterDrone.Core.Models;
using CounterDrone.Core.Reporting;
using CounterDrone.Core.Simulation;

namespace CounterDrone.Core.Services
{
    public class ReportService : IReportService
    {
        private readonly SQLiteConnection _db;
        private readonly IPathProvider _paths;
        /// <summary>
        /// Null until the first PDF export creates it; later PDF exports on this instance reuse it.
        /// </summary>
        private StandardPdfTemplate? _pdfTemplate;
        private const string FontFamily = "SimHei";
        private readonly ReportGenerator _generator = new();
        private readonly MarkdownRenderer _mdRenderer = new();

        /// <summary>
        /// The same options are used to serialize in Generate and deserialize in ExportReport, so
        /// both sides must keep the same converter for stored reports to export as PDF.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new()
        {
            Converters = { new ReportBlockConverter() }
        };

        public ReportService(SQLiteConnection db, IPathProvider paths)
        {
            _db = db;
            _paths = paths;
        }

        public SimulationReport Generate(string scenarioId, ScenarioConfig config, List<SimEvent> events, string finalDroneStatus, float duration)
        {
            // Each lookup is keyed by Id; ToDictionary throws if two rows share an Id.
            var droneLookup = _db.Table<DroneSpec>().ToDictionary(d => d.Id);
            var platformLookup = _db.Table<LaunchPlatformSpec>().ToDictionary(f => f.Id);
            var sensorLookup = _db.Table<SensorSpec>().ToDictionary(s => s.Id);

            int destroyed = events.Count(e => e.Type == SimEventType.DroneDestroyed);
            int reached = events.Count(e => e.Type == SimEventType.DroneReachedTarget);
            int intruded = events.Count(e => e.Type == SimEventType.ZoneIntruded);
            // Drone entries with quantities 3 and 2 give a total of 5.
            int totalDrones = config.Drones.Sum(t => t.Quantity);
            // Drones that reached their target and drones that intruded a zone are counted
            // together as getting through.
            var result = _generator.DetermineInterceptResult(destroyed, reached + intruded, totalDrones);

            var reportData = _generator.Generate(config, events, DroneStatus.Flying, duration, droneLookup, platformLookup, sensorLookup);

            var report = new SimulationReport
            {
                ScenarioId = scenarioId,
                ScenarioName = config.Info.Name,
                ScenarioNumber = config.Info.ScenarioNumber,
                CompletedAt = DateTime.UtcNow.ToString("o"),
                DroneCount = totalDrones,
                UnitCount = config.Units.Count,
                InterceptResult = (int)result,
                Content = _mdRenderer.Render(reportData),
                ReportDataJson = JsonSerializer.Serialize(reportData, JsonOpts)
            };

            // ExportToFile reloads the report by Id, so the report must be stored before the
            // export call.
            _db.Insert(report);
            var outputDir = Path.Combine(_paths.GetDataRoot(), "reports");
            ExportToFile(report.Id, outputDir, "md");
            return report;
        }

        public SimulationReport? GetReport(string id)
            => _db.Find<SimulationReport>(id);

        /// <summary>
        /// 删除指定报告
        /// </summary>
        public void DeleteReport(string id) => _db.Delete<SimulationReport>(id);

        /// <summary>
        /// 按场景名称（模糊）、推演时间范围搜索报告，支持分页。
        /// </summary>
        public PagedResult<SimulationReport> SearchReports(string? keyword, string? dateFrom, string? dateTo, int page, int pageSize)
        {
            // Page 3 with size 10 skips 20 rows; a page below 1 becomes 1, and a size below 1
            // becomes 10.
            if (page < 1) page = 1;
            if (pageSize < 1) pageSize = 10;
            int skip = (page - 1) * pageSize;

            var query = _db.Table<SimulationReport>().AsQueryable();

            if (!string.IsNullOrWhiteSpace(keyword))
                query = query.Where(r => r.ScenarioName.Contains(keyword) || r.ScenarioNumber.Contains(keyword));

            // Date bounds are compared as text against the ISO timestamps, not parsed as dates.
            if (!string.IsNullOrWhiteSpace(dateFrom))
                query = query.Where(r => r.CompletedAt.CompareTo(dateFrom) >= 0);

            if (!string.IsNullOrWhiteSpace(dateTo))
                query = query.Where(r => r.CompletedAt.CompareTo(dateTo) <= 0);

            // The count is taken before Skip and Take, so TotalCount covers every match and not
            // just this page.
            int totalCount = query.Count();

            // Newest reports come first.
            var items = query
                .OrderByDescending(r => r.CompletedAt)
                .Skip(skip)
                .Take(pageSize)
                .ToList();

            return new PagedResult<SimulationReport>
            {
                Items = items,
                TotalCount = totalCount,
                Page = page,
                PageSize = pageSize
            };
        }

        /// <summary>
        /// 导出报告为 byte[]（不写文件）
        /// 支持格式：md（Markdown 文本）、pdf（结构化 PDF）
        /// </summary>
        public byte[] ExportReport(string id, string format)
        {
            var report = _db.Find<SimulationReport>(id)
                ?? throw new ArgumentException($"报告 {id} 不存在");

            // ---- Markdown ----
            if (format == "md")
            {
                return Encoding.UTF8.GetBytes(report.Content);
            }

            // ---- 结构化 PDF ----
            if (format == "pdf")
            {
                // A report without structured data can still export as Markdown but not as PDF.
                if (string.IsNullOrEmpty(report.ReportDataJson))
                    throw new InvalidOperationException($"报告 {id} 缺少结构化数据，无法导出 PDF");

                var reportData = JsonSerializer.Deserialize<ReportData>(report.ReportDataJson, JsonOpts)
                    ?? throw new InvalidOperationException("报告数据反序列化失败");

                _pdfTemplate ??= new StandardPdfTemplate(_paths.GetFontPath(), FontFamily);

                return _pdfTemplate.Render(reportData);
            }

            // Any other format, including a different case such as "PDF", throws.
            throw new ArgumentException($"不支持的导出格式: {format}（仅支持 pdf / md）");
        }

        /// <summary>
        /// 导出报告到文件，文件名: {场景名称}_{yyyyMMdd_HHmmss}.{ext}
        /// </summary>
        public string ExportToFile(string reportId, string outputDir, string format)
        {
            var report = _db.Find<SimulationReport>(reportId)
                ?? throw new ArgumentException($"报告 {reportId} 不存在");

            Directory.CreateDirectory(outputDir);

            // The timestamp is the UTC time of the export, not the report's CompletedAt.
            var timestamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
            // Formats other than "pdf" get an md extension, but ExportReport still throws for an
            // unsupported format, so no file is written in that case.
            var ext = format == "pdf" ? "pdf" : "md";
            var invalidChars = Path.GetInvalidFileNameChars();
            // Characters that are invalid in file names become underscores; a null name gives a
            // file name that starts with "_".
            var safeName = new string((report.ScenarioName ?? string.Empty)
                .Select(ch => Array.IndexOf(invalidChars, ch) >= 0 ? '_' : ch)
                .ToArray());
            var fileName = $"{safeName}_{timestamp}.{ext}";
            var filePath = Path.Combine(outputDir, fileName);

            // Two exports of reports with the same name in the same second share a path, and the
            // later write replaces the earlier file.
            File.WriteAllBytes(filePath, ExportReport(reportId, format));
            return filePath;
        }
    }
}
