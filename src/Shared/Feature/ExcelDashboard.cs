namespace Belbeno.Oik.Web.Shared.Feature;

public static class ExcelDashboard
{
    public static bool IsDisabled { get; set; }
}
