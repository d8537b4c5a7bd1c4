/*
 * Parses lists of telemetry addresses into status, analog and accumulator tag objects, with one
 * region per kind and the same logic in each. Every kind accepts either a comma-separated string
 * or a ready collection of pieces. Parsing is all-or-nothing: the first piece TmAddr rejects
 * leaves the result empty and is returned as the error.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Web.Util;

public static class TmTagsUtil
{
    #region Status
    public static bool TryParseTmStatusList(string statuses, out List<TmStatus> result, out string? error)
        => TryParseTmStatusList(statuses.Split(',', StringSplitOptions.RemoveEmptyEntries), out result, out error);

    public static bool TryParseTmStatusList(IReadOnlyCollection<string> statuses, out List<TmStatus> result, out string? error)
    {
        result = new List<TmStatus>();
        // On success, error is left empty rather than null.
        error = string.Empty;
        if (statuses.IsNullOrEmpty()) return true;
        foreach (var s in statuses)
        {
            // Each piece is parsed with this region's tag type, TmType.Status.
            if (!TmAddr.TryParse(s, out var ad, TmType.Status))
            {
                // Clearing the list keeps a failed call from returning a partial list. The
                // untrimmed piece that failed becomes the error text.
                result.Clear();
                error = s;
                return false;
            }
            result.Add(new TmStatus(ad));
        }
        return true;
    }
    #endregion

    #region Analog
    public static bool TryParseTmAnalogList(string analogs, out List<TmAnalog> result, out string? error)
        => TryParseTmAnalogList(analogs.Split(',', StringSplitOptions.RemoveEmptyEntries), out result, out error);

    public static bool TryParseTmAnalogList(IReadOnlyCollection<string> analogs, out List<TmAnalog> result, out string? error)
    {
        result = new List<TmAnalog>();
        error = string.Empty;
        if (analogs.IsNullOrEmpty()) return true;
        foreach (var s in analogs)
        {
            // Parsing works the same way as for statuses, but with TmType.Analog, and a failure
            // likewise clears the list.
            if (!TmAddr.TryParse(s, out var ad, TmType.Analog))
            {
                result.Clear();
                error = s;
                return false;
            }
            result.Add(new TmAnalog(ad));
        }
        return true;
    }
    #endregion

    #region Accum
    public static bool TryParseTmAccumList(string accums, out List<TmAccum> result, out string? error)
        => TryParseTmAccumList(accums.Split(',', StringSplitOptions.RemoveEmptyEntries), out result, out error);

    public static bool TryParseTmAccumList(IReadOnlyCollection<string> accums, out List<TmAccum> result, out string? error)
    {
        result = new List<TmAccum>();
        error = string.Empty;
        if (accums.IsNullOrEmpty()) return true;
        foreach (var s in accums)
        {
            // Parsing works the same way as for statuses, but with TmType.Accum, and a failure
            // likewise clears the list.
            if (!TmAddr.TryParse(s, out var ad, TmType.Accum))
            {
                result.Clear();
                error = s;
                return false;
            }
            result.Add(new TmAccum(ad));
        }
        return true;
    }
    #endregion
}
