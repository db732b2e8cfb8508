/*
 * Checks report generation and the report library. RunAndReport runs a seeded demo to its end,
 * then hands the scenario detail, the engine's events, a "Completed" status and the final
 * simulation time to ReportService.Generate, which stores the report and returns it. The tests
 * read the stored copy back and compare its markdown tables with counts taken from the same event
 * list. They also check the outcome rule, keyword, date and page search, deletion, and export to
 * markdown and PDF.
 */
using System.Text;
using CounterDrone.Core.Models;
using CounterDrone.Core.Services;

namespace CounterDrone.Core.Tests;

public class ReportTests
{
    /// <summary>Runs a demo to its end and generates its report, as a host does.</summary>
    private static (SimulationReport report, ReportService service, List<Simulation.SimEvent> events) RunAndReport(TestHost h, string demo)
    {
        var id = h.DemoId(demo);
        var engine = h.Run(id);
        var service = new ReportService(h.Db, h.Paths);
        // The events are copied once, so the tests count the same snapshot that Generate received.
        var events = engine.Events.ToList();
        return (service.Generate(id, h.Scenarios.GetScenarioDetail(id)!, events, "Completed", engine.SimulationTime), service, events);
    }

    [Fact]
    public void Generate_StoresTheReportOfARunAndWritesItsMarkdownCopy()
    {
        using var h = new TestHost();
        var (report, service, events) = RunAndReport(h, "活塞拦截");

        var stored = service.GetReport(report.Id)!;
        Assert.Equal((int)InterceptResult.Success, stored.InterceptResult);
        Assert.Equal("[Demo] 活塞拦截-西风5ms", stored.ScenarioName);
        Assert.Contains("\"$blockType\":\"TableBlock\"", stored.ReportDataJson);
        // The expected launch count comes from the run's own events, so the markdown rows are
        // checked against whatever the engine produced, not a fixed number.
        int launches = events.Count(e => e.Type == SimEventType.MunitionLaunched);
        Assert.Contains($"| 弹药发射 | {launches} |", stored.Content);
        Assert.Contains("| 被摧毁 | 1 |", stored.Content);
        Assert.Contains($"| #1 | 地基 | (0, 0, 50) | 惰性气体（吸入式灭火） | 4 | {launches} |", stored.Content);
        Assert.Contains("对抗结果：成功拦截", stored.Content);
        // Generate also writes one .md copy under the reports folder. Assert.Single fails if there
        // are none or several.
        var copy = Assert.Single(Directory.GetFiles(Path.Combine(h.Root, "reports"), "*.md"));
        Assert.Equal(stored.Content, File.ReadAllText(copy));
    }

    [Fact]
    public void InterceptResult_IsSuccessPartialOrFailedByDestroyedAgainstTotal()
    {
        var g = new ReportGenerator();
        // The outcome is decided by the first argument against the third. All destroyed is
        // success, some destroyed is partial and none is failed.
        Assert.Equal(InterceptResult.Success, g.DetermineInterceptResult(3, 0, 3));
        Assert.Equal(InterceptResult.Partial, g.DetermineInterceptResult(1, 2, 3));
        Assert.Equal(InterceptResult.Failed, g.DetermineInterceptResult(0, 3, 3));
        // A total of zero counts as failed, not as success.
        Assert.Equal(InterceptResult.Failed, g.DetermineInterceptResult(0, 0, 0));
    }

    [Fact]
    public void ReportLibrary_SearchesByKeywordAndDatePagesAndDeletes()
    {
        using var h = new TestHost();
        var (zone, service, _) = RunAndReport(h, "管控区域侵入");
        var (noDefense, _, _) = RunAndReport(h, "无防御");
        Assert.Equal((int)InterceptResult.Failed, zone.InterceptResult);

        Assert.Equal(zone.Id, service.SearchReports("管控", null, null, 1, 10).Items.Single().Id);
        // A keyword also matches the scenario number, not only the name.
        Assert.Single(service.SearchReports(noDefense.ScenarioNumber, null, null, 1, 10).Items);
        // The start date is written in round-trip "o" format. With a page size of 1, page 2 holds
        // the report of the first run, so results come newest first.
        var page = service.SearchReports("Demo", DateTime.UtcNow.AddHours(-1).ToString("o"), null, 2, 1);
        Assert.Equal((2, 2, zone.Id), (page.TotalCount, page.TotalPages, page.Items.Single().Id));
        // An end date far in the past excludes both reports.
        Assert.Equal(0, service.SearchReports(null, null, "2000-01-01", 1, 10).TotalCount);

        service.DeleteReport(zone.Id);
        Assert.Null(service.GetReport(zone.Id));
        // An empty keyword matches every remaining report.
        Assert.Single(service.SearchReports("", null, null, 1, 10).Items);
    }

    [Fact]
    public void Export_GivesMarkdownAndAPdfInTheShippedChineseFont()
    {
        using var h = new TestHost();
        var (report, service, _) = RunAndReport(h, "空基拦截");

        Assert.Equal(report.Content, Encoding.UTF8.GetString(service.ExportReport(report.Id, "md")));
        var pdf = service.ExportReport(report.Id, "pdf");
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        // Latin1 maps each byte to one character, so the raw PDF bytes can be searched for the
        // embedded font's name.
        Assert.Contains("+AR#20PL#20SungtiL#20GB", Encoding.Latin1.GetString(pdf));

        var mdFile = service.ExportToFile(report.Id, Path.Combine(h.Root, "out"), "md");
        var pdfFile = service.ExportToFile(report.Id, Path.Combine(h.Root, "out"), "pdf");
        Assert.EndsWith(".md", mdFile);
        Assert.Equal(report.Content, File.ReadAllText(mdFile));
        // The exported file name starts with the scenario name followed by an underscore.
        Assert.StartsWith("[Demo] 空基拦截-东风5ms_", Path.GetFileName(pdfFile));
        Assert.Equal("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(pdfFile), 0, 4));
    }

    [Fact]
    public void Export_RefusesOtherFormatsAndUnknownReports()
    {
        using var h = new TestHost();
        var (report, service, _) = RunAndReport(h, "无防御");

        var e = Assert.Throws<ArgumentException>(() => service.ExportToFile(report.Id, Path.Combine(h.Root, "out"), "docx"));
        Assert.StartsWith("不支持的导出格式: docx", e.Message);
        // The format is refused before anything is written, so the out folder holds no files
        // afterwards.
        Assert.False(Directory.EnumerateFiles(Path.Combine(h.Root, "out")).Any());
        // An unknown report id is refused with the same exception type as an unknown format.
        Assert.Throws<ArgumentException>(() => service.ExportReport("no-such-id", "md"));
    }
}
