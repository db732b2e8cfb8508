/*
 * Renders ReportData into raw bytes for a report output.
 */
namespace CounterDrone.Core.Reporting
{
    public interface IReportTemplate
    {
        byte[] Render(ReportData data);
    }
}
