// Plain stand-in of the report service: a resolved report (its definition bytes and its name).
namespace Telerik.Reporting.Services;

public sealed record ReportSource(string Name, byte[] Definition);
