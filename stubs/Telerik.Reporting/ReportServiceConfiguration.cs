// Plain stand-in of the report service: what a reports controller is configured with.
using Telerik.Reporting.Cache.File;

namespace Telerik.Reporting.Services;

public sealed class ReportServiceConfiguration
{
    public required string HostAppId { get; init; }

    public required IReportSourceResolver ReportSourceResolver { get; init; }

    public required FileStorage Storage { get; init; }
}
