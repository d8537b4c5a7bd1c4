// Replacement of the outside TM client library: data API, tag values, properties, lookups, classes and tree.
using System.Data.Common;
using Belbeno.Oik.Tm.Interfaces;
using Dapper;

namespace Belbeno.Oik.Tm.Api;

// SQL on the stand-in's tables of tms.sql; snake_case columns fill members by Dapper's MatchNamesWithUnderscores,
// which the program turns on at start.
public partial class OikDataApi
{
    private const string StatusSelect = """
        SELECT s.tma, s.name, s.class_id, s.status, s.flags, s.change_time, s.has_telecontrol, c.*
        FROM tms_status s LEFT JOIN tms_status_class c ON c.id = s.class_id
        """;
    private const string AnalogSelect =
        "SELECT tma, name, class_id, value, unit, flags, change_time, has_teleregulation FROM tms_analog";
    private const string AccumSelect = "SELECT tma, name, class_id, value, unit, flags, change_time FROM tms_accum";
    private const string ByTmas = " WHERE tma = ANY(@tmas)";
    private const string ByRtu = " WHERE ch = @ch AND rtu = @rtu ORDER BY point";

    // A time option holds when the time is within the last N minutes (Within) or not (NotWithin, also when unset).
    private const string LookupWhere = """
         WHERE (cardinality(@classIds) = 0 OR class_id = ANY(@classIds))
           AND (flags & @flags) = @flags
           AND (@changeOption::int IS NULL OR @changeMinutes::int IS NULL OR
                coalesce(change_time >= localtimestamp - make_interval(mins => @changeMinutes::int), false) = (@changeOption = 0))
           AND (@updateOption::int IS NULL OR @updateMinutes::int IS NULL OR
                coalesce(update_time >= localtimestamp - make_interval(mins => @updateMinutes::int), false) = (@updateOption = 0))
        """;

    public Task UpdateStatuses(IReadOnlyList<TmStatus> statuses) => Update(statuses, true);

    public Task UpdateAnalogs(IReadOnlyList<TmAnalog> analogs) => Update(analogs, true);

    public Task UpdateAccums(IReadOnlyList<TmAccum> accums) => Update(accums, true);

    public Task UpdateStatus(TmStatus status) => Update([status], true);

    public Task UpdateAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Default) => Update([analog], true);

    public Task UpdateStatusesPropertiesAndClassData(IReadOnlyDictionary<int, TmStatus> statuses) =>
        Update([.. statuses.Values], false);

    public Task UpdateAnalogsPropertiesAndClassData(IReadOnlyDictionary<int, TmAnalog> analogs) =>
        Update([.. analogs.Values], false);

    public Task UpdateAccumsPropertiesAndClassData(IReadOnlyDictionary<int, TmAccum> accums) =>
        Update([.. accums.Values], false);

    public Task UpdateTagPropertiesAndClassData(TmTag tag, PreferApi prefer = PreferApi.Default) => Update([tag], false);

    public Task UpdateStatusesFromRetro(IReadOnlyList<TmStatus> statuses, DateTime? time) =>
        UpdateFromRetro(statuses, "SELECT DISTINCT ON (tma) tma, status, flags, time AS change_time FROM tms_status_archive", time);

    /// <summary>The stand-in keeps one archive, so <paramref name="retroNum"/> selects nothing.</summary>
    public Task UpdateAnalogsFromRetro(IReadOnlyList<TmAnalog> analogs, DateTime? time, int retroNum) =>
        UpdateFromRetro(analogs, "SELECT DISTINCT ON (tma) tma, value, flags, time AS change_time FROM tms_analog_archive", time);

    public Task UpdateAccumsFromRetro(IReadOnlyList<TmAccum> accums, DateTime? time) =>
        UpdateFromRetro(accums, "SELECT DISTINCT ON (tma) tma, value, flags, time AS change_time FROM tms_accum_archive", time);

    /// <summary>Statuses of the filter's classes (any when none) having all its flags, by time options; null on failure.</summary>
    public async Task<IReadOnlyCollection<TmStatus>?> LookupStatuses(TmStatusFilter filter) =>
        await Lookup<TmStatus>(TmType.Status, filter, " AND (@s2::int IS NULL OR status = @s2)", filter.S2Status);

    public async Task<IReadOnlyCollection<TmAnalog>?> LookupAnalogs(TmAnalogFilter filter) =>
        await Lookup<TmAnalog>(TmType.Analog, filter, string.Empty, null);

    public async Task<IReadOnlyCollection<TmStatusClass>> GetStatusesClasses() =>
        await QueryAsync<TmStatusClass>("SELECT * FROM tms_status_class ORDER BY id");

    /// <summary>Analog classes (accums use them too).</summary>
    public async Task<IReadOnlyCollection<TmAnalogClass>> GetAnalogsClasses(PreferApi prefer = PreferApi.Default) =>
        await QueryAsync<TmAnalogClass>("SELECT id, name FROM tms_analog_class ORDER BY id");

    public async Task<IEnumerable<TmTagWithBlockedEvents>> GetTagsWithBlockedEvents()
    {
        var rows = await QueryAsync<(int Type, int Tma, string Name, DateTime? Time)>("""
            SELECT 1, tma, name, event_block_time FROM tms_status WHERE event_block_time IS NOT NULL
            UNION ALL SELECT 2, tma, name, event_block_time FROM tms_analog WHERE event_block_time IS NOT NULL
            UNION ALL SELECT 3, tma, name, event_block_time FROM tms_accum WHERE event_block_time IS NOT NULL
            ORDER BY 4, 1, 2
            """);
        return rows.Select(r => new TmTagWithBlockedEvents
        {
            TmAddr = new TmAddr((TmType)r.Type, unchecked((uint)r.Tma)), EventBlockTime = r.Time, Name = r.Name,
        }).ToList();
    }

    /// <summary>The channel's name; empty for an unknown channel.</summary>
    public async Task<string> GetChannelName(int channelId) =>
        (await QueryAsync<string>("SELECT name FROM tms_channel WHERE ch = @channelId", new { channelId })).FirstOrDefault()
        ?? string.Empty;

    public async Task<string> GetRtuName(int channelId, int rtuId) =>
        (await QueryAsync<string>("SELECT name FROM tms_rtu WHERE ch = @channelId AND rtu = @rtuId", new { channelId, rtuId }))
        .FirstOrDefault() ?? string.Empty;

    public async Task<IReadOnlyCollection<TmChannel>> GetTmTreeChannels() =>
        await QueryAsync<TmChannel>("SELECT ch AS channel_id, name FROM tms_channel ORDER BY ch");

    /// <summary>RTUs of the channel; empty for an unknown channel.</summary>
    public async Task<IReadOnlyCollection<TmRtu>?> GetTmTreeRtus(int channelId) =>
        await QueryAsync<TmRtu>("SELECT ch AS channel_id, rtu AS rtu_id, name FROM tms_rtu WHERE ch = @channelId ORDER BY rtu",
            new { channelId });

    public async Task<IReadOnlyCollection<TmStatus>> GetTmTreeStatuses(int channelId, int rtuId) =>
        MakeTags<TmStatus>(TmType.Status, await QueryTags(TmType.Status, ByRtu, new { ch = channelId, rtu = rtuId }));

    public async Task<IReadOnlyCollection<TmAnalog>> GetTmTreeAnalogs(int channelId, int rtuId) =>
        MakeTags<TmAnalog>(TmType.Analog, await QueryTags(TmType.Analog, ByRtu, new { ch = channelId, rtu = rtuId }));

    public async Task<IReadOnlyCollection<TmAccum>> GetTmTreeAccums(int channelId, int rtuId) =>
        MakeTags<TmAccum>(TmType.Accum, await QueryTags(TmType.Accum, ByRtu, new { ch = channelId, rtu = rtuId }));

    private async Task<List<T>> QueryAsync<T>(string sql, object? param = null)
    {
        await using var connection = await OpenSqlAsync();
        return (await connection.DbConnection.QueryAsync<T>(sql, param)).AsList();
    }

    private async Task<List<TagRow>> QueryTags(TmType type, string where, object param)
    {
        if (type != TmType.Status)
            return await QueryAsync<TagRow>((type == TmType.Analog ? AnalogSelect : AccumSelect) + where, param);
        await using var connection = await OpenSqlAsync();
        var rows = await connection.DbConnection.QueryAsync<TagRow, TmStatusClass?, TagRow>(StatusSelect + where,
            (row, statusClass) => { row.Class = statusClass; return row; }, param, splitOn: "id");
        return rows.AsList();
    }

    /// <summary>Fills values (values) or properties and class data of the tags from their rows, all of one kind.</summary>
    private async Task Update(IReadOnlyCollection<TmTag> tags, bool values)
    {
        if (tags.Count == 0)
            return;
        var tmas = tags.Select(t => t.TmAddr.ToTma()).Distinct().ToArray();
        var rows = (await QueryTags(TypeOf(tags.First()), ByTmas, new { tmas })).ToDictionary(r => r.Tma);
        foreach (var tag in tags)
        {
            rows.TryGetValue(tag.TmAddr.ToTma(), out var row);
            if (values)
                FillValues(tag, row);
            else if (row != null)
                FillProperties(tag, row);
        }
    }

    /// <summary>Values (change time: the row's time) of the latest archive row not after the time (now when null); none: invalid.</summary>
    private async Task UpdateFromRetro(IReadOnlyCollection<TmTag> tags, string select, DateTime? time)
    {
        if (tags.Count == 0)
            return;
        if (time?.Kind == DateTimeKind.Utc)
            time = DateTime.SpecifyKind(time.Value.ToLocalTime(), DateTimeKind.Unspecified);
        var tmas = tags.Select(t => t.TmAddr.ToTma()).Distinct().ToArray();
        var rows = (await QueryAsync<TagRow>(
                select + " WHERE tma = ANY(@tmas) AND time <= coalesce(@time::timestamp, localtimestamp) ORDER BY tma, time DESC",
                new { tmas, time }))
            .ToDictionary(r => r.Tma);
        foreach (var tag in tags)
        {
            rows.TryGetValue(tag.TmAddr.ToTma(), out var row);
            FillValues(tag, row);
        }
    }

    private async Task<List<T>?> Lookup<T>(TmType type, TmTagFilter filter, string extraWhere, int? s2) where T : TmTag
    {
        var param = new
        {
            classIds = filter.ClassIds.ToArray(), flags = (int)filter.Flags, s2,
            changeOption = (int?)filter.ChangeTimeOption, changeMinutes = filter.ChangeTimeMinutes,
            updateOption = (int?)filter.UpdateTimeOption, updateMinutes = filter.UpdateTimeMinutes,
        };
        try
        {
            return MakeTags<T>(type, await QueryTags(type, LookupWhere + extraWhere + " ORDER BY ch, rtu, point", param));
        }
        catch (DbException e)
        {
            Tms.PrintDebug($"Поиск ТМ не удался: {e.Message}");
            return null;
        }
    }

    private static List<T> MakeTags<T>(TmType type, List<TagRow> rows) where T : TmTag => rows.Select(row =>
    {
        var tag = (T)NewTag(new TmAddr(type, unchecked((uint)row.Tma)));
        FillValues(tag, row);
        FillProperties(tag, row);
        return tag;
    }).ToList();

    private static TmTag NewTag(TmAddr addr) => addr.Type switch
    {
        TmType.Status => new TmStatus(addr),
        TmType.Analog => new TmAnalog(addr),
        _ => new TmAccum(addr),
    };

    private static TmType TypeOf(TmTag tag) => tag switch
    {
        TmStatus => TmType.Status,
        TmAnalog => TmType.Analog,
        _ => TmType.Accum,
    };

    /// <summary>A tag the server has no row for is invalid.</summary>
    private static void FillValues(TmTag tag, TagRow? row)
    {
        tag.Flags = row?.Flags ?? TmFlags.Invalid;
        tag.ChangeTime = row?.ChangeTime;
        switch (tag)
        {
            case TmStatus s: s.Status = row?.Status ?? 0; break;
            case TmAnalog a: a.Value = row?.Value ?? 0; break;
            case TmAccum c: c.Value = row?.Value ?? 0; break;
        }
    }

    private static void FillProperties(TmTag tag, TagRow row)
    {
        tag.Name = row.Name;
        tag.ClassId = row.ClassId;
        switch (tag)
        {
            case TmStatus s:
                s.HasTelecontrol = row.HasTelecontrol;
                s.Class = row.Class;
                break;
            case TmAnalog a:
                a.Unit = row.Unit;
                a.HasTeleregulation = row.HasTeleregulation;
                break;
            case TmAccum c:
                c.Unit = row.Unit;
                break;
        }
    }

    /// <summary>A row of tms_status, tms_analog, tms_accum or their archives (what the query selects).</summary>
    private sealed class TagRow
    {
        public int Tma { get; set; }
        public string Name { get; set; } = string.Empty;
        public int ClassId { get; set; }
        public int Status { get; set; }
        public float Value { get; set; }
        public string Unit { get; set; } = string.Empty;
        public TmFlags Flags { get; set; }
        public DateTime? ChangeTime { get; set; }
        public bool HasTelecontrol { get; set; }
        public bool HasTeleregulation { get; set; }
        public TmStatusClass? Class { get; set; }
    }
}
