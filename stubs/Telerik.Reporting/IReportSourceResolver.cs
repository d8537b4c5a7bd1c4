// Plain stand-in of the report service: the hook that turns a report id into a report definition.
namespace Telerik.Reporting.Services;

public interface IReportSourceResolver
{
    /// <summary>The report with this id, or null when there is none.</summary>
    Task<ReportSource?> ResolveAsync(string report, CancellationToken ct);
}
