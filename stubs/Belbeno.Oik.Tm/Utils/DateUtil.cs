// Replacement of the outside TM client library: dates as the TM server prints them.
using System.Globalization;

namespace Belbeno.Oik.Tm.Utils;

public static class DateUtil
{
    private static readonly string[] TmFormats =
    [
        "dd.MM.yyyy", "d.M.yyyy",
        "dd.MM.yyyy HH:mm", "d.M.yyyy H:mm",
        "dd.MM.yyyy HH:mm:ss", "d.M.yyyy H:mm:ss",
    ];

    /// <summary>Parses e.g. "05.03.2024" or "05.03.2024 14:07"; null on null or unreadable text.</summary>
    public static DateTime? GetDateFromTmString(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;
        return DateTime.TryParseExact(s.Trim(), TmFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date
            : null;
    }
}
