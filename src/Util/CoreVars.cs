namespace Belbeno.Oik.Web.Util;

/// <summary>
/// Folders the server writes to, under its own base directory.
/// </summary>
public static class CoreVars
{
    public static string LogsFolder { get; } = Path.Combine(AppContext.BaseDirectory, "logs");

    public static string TempDataFolder { get; } = Path.Combine(AppContext.BaseDirectory, "temp");
}
