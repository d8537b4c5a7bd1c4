// Replacement of the outside TM client library: data API, values, manual and backdated values, normal states.
using Belbeno.Oik.Tm.Interfaces;
using Dapper;

namespace Belbeno.Oik.Tm.Api;

// A write changes the tag's row of tms_status / tms_analog: the value, the flags (16 manually blocked, 32 manually set),
// update_time now and change_time now when the value or flags change. A tag the server has no row for stays unknown.
public partial class OikDataApi
{
    public Task SetStatus(int ch, int rtu, int point, int value) =>
        WriteTagAsync(TmType.Status, Tma(ch, rtu, point), "@value", value);

    public Task SetAnalog(int ch, int rtu, int point, float value, PreferApi prefer = PreferApi.Default) =>
        WriteTagAsync(TmType.Analog, Tma(ch, rtu, point), "@value", value);

    /// <summary>Turns the status over, set manually; blocked manually when asked, else unblocked.</summary>
    public Task SwitchStatusManually(TmStatus status, bool alsoBlockManually) =>
        WriteTagAsync(TmType.Status, status.TmAddr.ToTma(), "1 - status", 0, ManualFlags(alsoBlockManually), ManualBlock(!alsoBlockManually));

    /// <summary>Sets the value, set manually; blocked manually when asked, else unblocked.</summary>
    public Task SetAnalogManually(TmAnalog analog, float value, bool alsoBlockManually) =>
        WriteTagAsync(TmType.Analog, analog.TmAddr.ToTma(), "@value", value, ManualFlags(alsoBlockManually), ManualBlock(!alsoBlockManually));

    public Task SetStatusBackdateManually(TmStatus status, int value, DateTime time) =>
        WriteBackdateAsync(TmType.Status, status.TmAddr.ToTma(), value, time);

    public Task SetAnalogBackdateManually(TmAnalog analog, float value, DateTime time) =>
        WriteBackdateAsync(TmType.Analog, analog.TmAddr.ToTma(), value, time);

    public Task SetStatusNormalOn(TmStatus status, PreferApi prefer = PreferApi.Default) => SetNormalAsync(status, 1);

    public Task SetStatusNormalOff(TmStatus status, PreferApi prefer = PreferApi.Default) => SetNormalAsync(status, 0);

    public Task ClearStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Default) => SetNormalAsync(status, -1);

    /// <summary>The normal state 0 or 1; -1 when none is set or the server has no such status.</summary>
    public async Task<int> GetStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Default) =>
        (await QueryAsync<int?>("SELECT normal_status FROM tms_status WHERE tma = @tma", new { tma = status.TmAddr.ToTma() }))
        .FirstOrDefault() ?? -1;

    /// <summary>
    /// Sets the value of a status or analog to <paramref name="valueSql"/> (SQL over the row and @value, @tma), with the
    /// flags <paramref name="set"/> set and <paramref name="clear"/> cleared; the number of rows changed (0: no such tag).
    /// </summary>
    internal async Task<int> WriteTagAsync<T>(TmType type, int tma, string valueSql, T value, TmFlags set = 0, TmFlags clear = 0)
    {
        var (table, column) = type == TmType.Status ? ("tms_status", "status") : ("tms_analog", "value");
        await using var sql = await OpenSqlAsync();
        return await sql.DbConnection.ExecuteAsync($"""
            UPDATE {table} SET {column} = {valueSql}, flags = (flags & @keep) | @set, update_time = localtimestamp,
                change_time = CASE WHEN {column} <> {valueSql} OR flags <> (flags & @keep) | @set THEN localtimestamp ELSE change_time END
            WHERE tma = @tma
            """, new { tma, value, set = (int)set, keep = ~(int)clear });
    }

    /// <summary>
    /// Stores the value, set manually, in the tag's archive at the time and, when the time is after the tag's change
    /// time, makes it the current value changed at that time.
    /// </summary>
    private async Task WriteBackdateAsync<T>(TmType type, int tma, T value, DateTime time)
    {
        var (table, column) = type == TmType.Status ? ("tms_status", "status") : ("tms_analog", "value");
        time = DateTime.SpecifyKind(time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time, DateTimeKind.Unspecified);
        await using var sql = await OpenSqlAsync();
        await sql.DbConnection.ExecuteAsync($"""
            INSERT INTO {table}_archive (tma, time, {column}, flags) SELECT tma, @time, @value, @set FROM {table} WHERE tma = @tma
                ON CONFLICT (tma, time) DO UPDATE SET {column} = excluded.{column}, flags = excluded.flags;
            UPDATE {table} SET {column} = @value, flags = flags | @set, change_time = @time, update_time = localtimestamp
                WHERE tma = @tma AND (change_time IS NULL OR change_time < @time);
            """, new { tma, value, time, set = (int)TmFlags.ManuallySet });
    }

    private async Task SetNormalAsync(TmStatus status, int normal)
    {
        await using var sql = await OpenSqlAsync();
        await sql.DbConnection.ExecuteAsync("UPDATE tms_status SET normal_status = @normal WHERE tma = @tma",
            new { normal, tma = status.TmAddr.ToTma() });
    }

    private static int Tma(int ch, int rtu, int point) => unchecked((ch << 24) | (rtu << 16) | point);

    private static TmFlags ManualFlags(bool block) => TmFlags.ManuallySet | ManualBlock(block);

    private static TmFlags ManualBlock(bool block) => block ? TmFlags.ManuallyBlocked : TmFlags.None;
}
