/*
 * Turns an AppStage into a display suffix: Dev, Alpha and Beta give a leading space plus their L
 * text, and every other value gives an empty string.
 */
using Belbeno.Oik.Web.Resources;

namespace Belbeno.Oik.Web.Models;

public static class AppStageExtensions
{
    public static string ToDisplayName(this AppStage value)
    {
        return value switch
        {
            AppStage.Dev => " " + L.AppInfo_StageDev,
            AppStage.Alpha => " " + L.AppInfo_StageAlpha,
            AppStage.Beta => " " + L.AppInfo_StageBeta,
            AppStage.Release => "",
            _ => ""
        };
    }
}
