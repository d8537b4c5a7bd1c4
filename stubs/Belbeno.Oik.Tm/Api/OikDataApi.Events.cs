// Replacement of the outside TM client library: data API, events, user actions, alerts, acknowledgement, alarms and impulse archive.
using System.Data.Common;
using Belbeno.Oik.Tm.Interfaces;
using Dapper;

namespace Belbeno.Oik.Tm.Api;

// SQL on tms.sql's event tables (tms_event_log, tms_user_action_log), its tags and analog archive, and the project's
// oik_alerts and notes (oik_event_log_notes by elix bytes, oik_user_actions_log_notes by user action id).
public partial class OikDataApi
{
    /// <summary>Elix R of the stand-in's event log: its one epoch (the log never restarts); M is the event's number.</summary>
    private const ulong EventLogEpoch = 1;

    private const string EventSelect = """
        SELECT x.time, x.type, x.importance, tms_addr(x.tma) AS tm_addr, x.name, x.text, n.note_comment, @r AS r, x.m
        FROM tms_event_log x LEFT JOIN oik_event_log_notes n ON n.elix = tms_elix(@r, x.m)
        """;

    // Archive filters both logs share (x: the log row, n: its note): tag addresses (type and tma), status classes of the
    // tag, equipment (as the archive endpoint parses it: whole RTUs, or RTU and channel as (rtu << 8) | ch), note comment, note time and note tags.
    private const string ArchiveWhere = """
         AND x.time BETWEEN coalesce(@start, '-infinity') AND coalesce(@end, 'infinity')
         AND (cardinality(@addrs) = 0 OR ((x.tag_type::bigint << 32) | (x.tma::bigint & 4294967295)) = ANY(@addrs))
         AND (cardinality(@classIds) = 0 OR EXISTS (SELECT FROM tms_status s WHERE x.tag_type = 1 AND s.tma = x.tma AND s.class_id = ANY(@classIds)))
         AND (cardinality(@rtus) + cardinality(@rtuChs) = 0 OR ((x.tma >> 16) & 255) = ANY(@rtus) OR ((((x.tma >> 16) & 255) << 8) | ((x.tma >> 24) & 255)) = ANY(@rtuChs))
         AND (@hasComment::boolean IS NULL OR (coalesce(n.note_comment, '') <> '') = @hasComment)
         AND (@hasTime::boolean IS NULL OR (n.note_time IS NOT NULL) = @hasTime)
         AND (cardinality(@tagIds) = 0 OR n.note_tag_id = ANY(@tagIds))
        """;

    /// <summary>Position of the newest event; (epoch, 0) while the log is empty.</summary>
    public async Task<TmEventElix> GetCurrentEventsElix() =>
        new(EventLogEpoch, (ulong)(await QueryAsync<long>("SELECT coalesce(max(m), 0) FROM tms_event_log"))[0]);

    /// <summary>
    /// Events after <paramref name="from"/> in log order and the position of the last one. A position of another epoch, or
    /// one past the end of the numbers, reads from the start.
    /// </summary>
    public async Task<(IReadOnlyCollection<TmEvent> events, TmEventElix next)> GetCurrentEvents(TmEventElix from)
    {
        var after = from.R == EventLogEpoch && from.M <= long.MaxValue ? (long)from.M : 0;
        var events = await QueryEvents(EventSelect + " WHERE x.m > @after ORDER BY x.m", new { r = (long)EventLogEpoch, after });
        return (events, events.Count > 0 ? events[^1].Elix : from);
    }

    /// <summary>
    /// Events in the filter's time range (inclusive) by time: none when the source is users only; types and importances
    /// (any bit; 0: all) and the reserve exclusion narrow events only, besides the filters both logs share. Null on failure.
    /// </summary>
    public async Task<IReadOnlyCollection<TmEvent>?> GetEventsArchive(TmEventFilter filter) =>
        filter.Source == TmEventSource.Users ? [] : await Archive(() => QueryEvents(EventSelect + """
             WHERE (@types = 0 OR (x.type & @types) <> 0) AND (@importances = 0 OR ((1 << x.importance) & @importances) <> 0)
               AND NOT (@excludeReserve AND x.from_reserve)
            """ + ArchiveWhere + " ORDER BY x.time, x.m", ArchiveParam(filter)));

    /// <summary>
    /// User actions in the filter's time range (inclusive) by time: none when the source is the TM server only; the
    /// categories (none: all) narrow user actions only, besides the filters both logs share. Null on failure.
    /// </summary>
    public async Task<IReadOnlyCollection<TmUserAction>?> GetUserActionsArchive(TmEventFilter filter) =>
        filter.Source == TmEventSource.TmServer ? [] : await Archive(() => QueryAsync<TmUserAction>("""
            SELECT x.id AS user_action_id, x.time, x.category, x.user_name, tms_addr(x.tma) AS tm_addr, x.name, x.text, n.note_comment
            FROM tms_user_action_log x LEFT JOIN oik_user_actions_log_notes n ON n.id = x.id
            WHERE (cardinality(@categories) = 0 OR x.category = ANY(@categories))
            """ + ArchiveWhere + " ORDER BY x.time, x.id", ArchiveParam(filter)));

    /// <summary>All alerts, newest first; an alert's address is empty when it has no tag (tma 0).</summary>
    public async Task<IReadOnlyCollection<TmAlert>> GetAlerts(PreferApi prefer = PreferApi.Default) =>
        await QueryAsync<TmAlert>("""
            SELECT id, tms_addr(tma) AS tm_addr, name, coalesce(importance, 0) AS importance,
                   coalesce(active, false) AS is_active, coalesce(unack, false) AS is_unacked, time
            FROM oik_alerts ORDER BY time DESC, id
            """);

    /// <summary>Removes the alert; an unknown id removes nothing.</summary>
    public async Task RemoveAlert(string id)
    {
        await using var sql = await OpenSqlAsync();
        await sql.DbConnection.ExecuteAsync("DELETE FROM oik_alerts WHERE id = @id", new { id });
    }

    public Task AckStatus(TmStatus status, PreferApi prefer = PreferApi.Default) => Ack(TmType.Status, status.TmAddr.ToTma());

    public Task AckAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Default) => Ack(TmType.Analog, analog.TmAddr.ToTma());

    public Task AckAllStatuses(PreferApi prefer = PreferApi.Default) => Ack(TmType.Status, null);

    public Task AckAllAnalogs(PreferApi prefer = PreferApi.Default) => Ack(TmType.Analog, null);

    /// <summary>
    /// Alarms of the analog: a Max alarm's threshold name is an expression and its activity is stored; any other
    /// threshold's name starts with its compare sign ("<" or ">") and it is active while the value lies beyond it.
    /// </summary>
    public async Task<IReadOnlyCollection<TmAlarm>> GetAnalogAlarms(TmAnalog analog) =>
        await QueryAsync<TmAlarm>("""
            SELECT al.type, al.name, al.threshold_name, al.value,
                   coalesce(CASE WHEN al.type = 0 THEN al.is_active WHEN left(al.threshold_name, 1) = '<' THEN a.value < al.value
                                 ELSE a.value > al.value END, false) AS is_active
            FROM tms_analog_alarm al LEFT JOIN tms_analog a ON a.tma = al.tma
            WHERE al.tma = @tma ORDER BY al.id
            """, new { tma = analog.TmAddr.ToTma() });

    /// <summary>
    /// Average, minimum, maximum and all flags of the stored values per step over [start, end), each at its step's start
    /// (start + k·step); steps without values are left out. Step 0: every stored time is a step of its own.
    /// </summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveAverage(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) =>
        await QueryAsync<TmAnalogImpulseArchiveAverage>("""
            SELECT b.time, avg(b.value)::real AS value, min(b.value) AS min_value, max(b.value) AS max_value, bit_or(b.flags) AS flags
            FROM (SELECT CASE WHEN @step > 0 THEN @start + make_interval(secs => floor(extract(epoch FROM time - @start) / nullif(@step, 0))::float8 * @step)
                              ELSE time END AS time, value, flags
                  FROM tms_analog_archive WHERE tma = @tma AND time >= @start AND time < @end) b
            GROUP BY b.time ORDER BY b.time
            """, RetroParam(analog, filter));

    /// <summary>The stored values over [start, end].</summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveInstant(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) =>
        await QueryAsync<TmAnalogImpulseArchiveInstant>("SELECT time, value, flags FROM tms_analog_archive" + RetroRange + " ORDER BY time",
            RetroParam(analog, filter));

    /// <summary>
    /// The value at each step time start + k·step not after end: the latest stored value not after it, else 0 and invalid.
    /// Step 0: every stored time over [start, end] is a step of its own (the stored values).
    /// </summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveSlices(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) =>
        await QueryAsync<TmAnalogImpulseArchiveInstant>($"""
            SELECT t.time, coalesce(r.value, 0) AS value, coalesce(r.flags, {(int)TmFlags.Invalid}) AS flags
            FROM {((filter.Step ?? 0) > 0 ? "generate_series(@start, @end, make_interval(secs => @step)) t(time)"
                : "(SELECT time FROM tms_analog_archive" + RetroRange + ") t")}
            LEFT JOIN LATERAL (SELECT value, flags FROM tms_analog_archive a
                               WHERE a.tma = @tma AND a.time <= t.time ORDER BY a.time DESC LIMIT 1) r ON true
            ORDER BY t.time
            """, RetroParam(analog, filter));

    private const string RetroRange = " WHERE tma = @tma AND time BETWEEN @start AND @end";

    private static object RetroParam(TmAnalog analog, TmAnalogRetroFilter filter) => new
    {
        tma = analog.TmAddr.ToTma(), start = ToDbTime(filter.StartTime), end = ToDbTime(filter.EndTime), step = filter.Step ?? 0,
    };

    private async Task<List<TmEvent>> QueryEvents(string sql, object param)
    {
        await using var connection = await OpenSqlAsync();
        return (await connection.DbConnection.QueryAsync<TmEvent, TmEventElix, TmEvent>(sql,
            (e, elix) => { e.Elix = elix; return e; }, param, splitOn: "r")).AsList();
    }

    private static async Task<IReadOnlyCollection<T>?> Archive<T>(Func<Task<List<T>>> query)
    {
        try
        {
            return await query();
        }
        catch (DbException e)
        {
            Tms.PrintDebug($"Архив событий не загружен: {e.Message}");
            return null;
        }
    }

    private static object ArchiveParam(TmEventFilter f) => new
    {
        r = (long)EventLogEpoch, start = f.StartTime is { } s ? ToDbTime(s) : (DateTime?)null,
        end = f.EndTime is { } e ? ToDbTime(e) : (DateTime?)null, types = (int)f.Types, importances = (int)f.Importances,
        excludeReserve = f.ExcludeFromReserve == true, addrs = f.TmAddrList.Select(a => a.ToFullTma()).ToArray(),
        classIds = f.TmStatusClassIdList.ToArray(), categories = f.Categories.Select(c => (int)c).ToArray(),
        rtus = f.ChannelAndRtuCollection.Where(x => x.Value == null).Select(x => x.Key).ToArray(),
        rtuChs = f.ChannelAndRtuCollection.Where(x => x.Value != null).SelectMany(x => x.Value!.Select(ch => (x.Key << 8) | ch)).ToArray(),
        hasComment = f.HasNoteComment, hasTime = f.HasNoteTime, tagIds = f.NoteTagIds.ToArray(),
    };

    /// <summary>Clears the unacknowledged flag of the tag (all tags of the kind when tma is null) and the unack state of its alerts.</summary>
    private async Task Ack(TmType type, int? tma)
    {
        await using var sql = await OpenSqlAsync();
        await sql.DbConnection.ExecuteAsync($"""
            UPDATE {(type == TmType.Status ? "tms_status" : "tms_analog")}
            SET flags = flags & ~{(int)TmFlags.Unacked}, change_time = localtimestamp, update_time = localtimestamp
            WHERE (flags & {(int)TmFlags.Unacked}) <> 0 AND (@tma::int IS NULL OR tma = @tma);
            UPDATE oik_alerts SET unack = false WHERE unack AND tag_type = @type AND (@tma::int IS NULL OR tma = @tma);
            """, new { type = (int)type, tma });
    }

    /// <summary>The server's local time (timestamp columns) of a time the caller may give in UTC.</summary>
    private static DateTime ToDbTime(DateTime time) =>
        time.Kind == DateTimeKind.Utc ? DateTime.SpecifyKind(time.ToLocalTime(), DateTimeKind.Unspecified) : time;
}
