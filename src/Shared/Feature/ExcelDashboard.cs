namespace Belbeno.Oik.Web.Shared.Feature;

/// <summary>Switch of the spreadsheet dashboards: off by default (the dashboards are served); when set, their endpoint answers 404.</summary>
public static class ExcelDashboard
{
    public static bool IsDisabled { get; set; }
}
