/*
 * Manages the temp data folder: deletes it with all its contents, or creates it on demand and
 * builds file paths inside it.
 */
namespace Belbeno.Oik.Web.Util;

public static class StorageUtil
{
    public static void CleanTempDataFolder()
    {
        if (!Directory.Exists(CoreVars.TempDataFolder))
            return;
        Directory.Delete(CoreVars.TempDataFolder, recursive: true);
    }

    /// <summary>
    /// Only joins the path; the file itself is not created.
    /// </summary>
    public static string EnsureTempFilePath(string filename)
    {
        if (!Directory.Exists(CoreVars.TempDataFolder))
            Directory.CreateDirectory(CoreVars.TempDataFolder);
        return Path.Combine(CoreVars.TempDataFolder, filename);
    }
}
