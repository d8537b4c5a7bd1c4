/*
 * Integration tests for the telemetry endpoints. Each test seeds rows straight into the database
 * through TmRows.ExecAsync, signs in as viewer through the shared factory, calls one route built
 * from its endpoint model's Route, and checks the parsed JSON or the status code. All tests share
 * one database, so each test works on its own RTU (201:1 to 201:7, or 202:1) or its own class id.
 * The reset argument clears that RTU first, so rows left by earlier runs cannot change a result.
 * GetTmAsync throws on an error status, so tests that expect 400 call GetAsync instead.
 */
using System.Net;
using System.Net.Http.Json;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Dapper;

namespace Belbeno.Oik.Web.Tests;

/// <summary>
/// Joining the collection gives every test the same OikWebFactory, so they all run against one app
/// and one database.
/// </summary>
[Collection(nameof(OikCollection))]
public class TmTests(OikWebFactory factory)
{
    /// <summary>Status, analog and accum 201:rtu:1 (a channel from 128 on: negative tma), after clearing 201:rtu.</summary>
    private static Task InsertTagsAsync(int rtu, int statusClass = 1) => TmRows.ExecAsync("""
        INSERT INTO tms_status (tma, name, class_id, status, flags, has_telecontrol, change_time)
            VALUES (tms_tma(201, @rtu, 1), 'Q1', @statusClass, 1, 8, true, '2024-03-05 10:00');
        INSERT INTO tms_analog (tma, name, class_id, value, unit, flags, has_teleregulation, change_time)
            VALUES (tms_tma(201, @rtu, 1), 'U', 1, 42.5, 'кВ', 1, true, '2024-03-05 10:01');
        INSERT INTO tms_accum (tma, name, class_id, value, unit, change_time) VALUES (tms_tma(201, @rtu, 1), 'W', 4, 7, 'МВт·ч', '2024-03-05 10:02');
        """, new { rtu, statusClass }, (201, rtu));

    [Fact]
    public async Task TmAnswersPropertiesAndCurrentValues()
    {
        await InsertTagsAsync(1);
        var client = await factory.SignInAsync("viewer");

        // Each list is a comma list of ch:rtu:point addresses. All three lists ask for the same
        // point, which exists once in each table.
        var tm = await client.GetTmAsync<TmResponse>($"{new TmData().Route}?statuses=201:1:1&analogs=201:1:1&accums=201:1:1");

        // Single fails if the endpoint returns extra or duplicate rows.
        var (s, a, c) = (tm.Statuses.Single(), tm.Analogs.Single(), tm.Accums.Single());
        // ChangeTime must equal the stored timestamp exactly, with no time-zone shift.
        Assert.Equal(("201:1:1", "Q1", 1, 8, 1, new DateTime(2024, 3, 5, 10, 0, 0)), (s.TmAddr, s.Name, s.Status, s.Flags, s.ClassId, s.ChangeTime));
        Assert.Equal(("U", 42.5f, "кВ", 1), (a.Name, a.Value, a.Unit, a.Flags));
        Assert.Equal(("W", 7f, "МВт·ч"), (c.Name, c.Value, c.Unit));
    }

    [Fact]
    public async Task TmNamesABadAddressAndNeedsSomeList()
    {
        var client = await factory.SignInAsync("viewer");

        // 1:1:1 is well formed and 1:256:2 is not, so the 400 body must name exactly the bad
        // entry. One bad address fails the whole request.
        var bad = await client.GetAsync($"{new TmData().Route}?statuses=1:1:1&analogs=1:1:1,1:256:2");
        // A request with no list at all is also rejected, rather than answered with empty lists.
        var none = await client.GetAsync(new TmData().Route);

        Assert.Equal((HttpStatusCode.BadRequest, HttpStatusCode.BadRequest), (bad.StatusCode, none.StatusCode));
        Assert.Contains("Неверный адрес: 1:256:2", await bad.Content.ReadAsStringAsync());
        Assert.Contains("хотя бы один адрес", await none.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TmInfoGivesCaptionsOnlyForStatusesWithAClass()
    {
        // Status 201:2:1 gets class 9401, so it picks up that class's captions.
        await InsertTagsAsync(2, 9401);
        // ON CONFLICT DO NOTHING keeps a class row left by earlier runs instead of failing. The
        // second status is given only a name, so its class_id falls to the column default, which
        // the test expects to read as 0.
        await TmRows.ExecAsync("""
            INSERT INTO tms_status_class (id, name, caption_off, caption_on, caption_command_off, caption_command_on, flag2_name, caption_flag2_on)
                VALUES (9401, 'Тест', 'Откл', 'Вкл', 'Отключить', 'Включить', 'Ремонт', 'Да') ON CONFLICT DO NOTHING;
            INSERT INTO tms_status (tma, name) VALUES (tms_tma(201, 2, 2), 'Без класса');
            """);
        var client = await factory.SignInAsync("viewer");

        // Statuses come back in request order, so index 0 is 201:2:1.
        var info = await client.GetTmAsync<TmInfoResponse>($"{new TmInfoData().Route}?statuses=201:2:1,201:2:2&analogs=201:2:1");

        var (with, without) = (info.Statuses[0], info.Statuses[1]);
        Assert.Equal(("Q1", 9401, true), (with.Name, with.ClassId, with.HasTelecontrol));
        // Captions has four entries, with off and on first. The other two stay null because only
        // the off and on caption columns were filled.
        Assert.Equal(["Откл", "Вкл", null, null], with.Captions);
        Assert.Equal(["Отключить", "Включить"], with.CommandCaptions);
        Assert.Null(with.Flag1);
        // Flag2 is the name, then a null for the column left empty, then the on caption. Flag1 is
        // null because no flag1 column was set.
        Assert.Equal(["Ремонт", null, "Да"], with.Flag2!);
        // A status without a class gets an empty caption list, not four nulls.
        Assert.Equal(("Без класса", 0, 0), (without.Name, without.ClassId, without.Captions.Count));
        Assert.Equal(("U", "кВ", true), (info.Analogs[0].Name, info.Analogs[0].Unit, info.Analogs[0].HasTeleregulation));
    }

    [Fact]
    public async Task TmValuesGiveCurrentValuesAndAnUnknownTagAsInvalid()
    {
        await InsertTagsAsync(3);
        // Raising the analog from 42.5 to 43.5 after the insert shows that the values route reads
        // the current row.
        await TmRows.ExecAsync("UPDATE tms_analog SET value = 43.5 WHERE tma = tms_tma(201, 3, 1)");
        var client = await factory.SignInAsync("viewer");

        // 201:3:9 was never inserted, yet it is answered rather than dropped, as status 0 with
        // flags 2. Accums are not requested, so that list is empty.
        var values = await client.GetTmAsync<TmValuesResponse>($"{new TmValuesData().Route}?statuses=201:3:1,201:3:9&analogs=201:3:1");

        Assert.Equal([(1, 8), (0, 2)], values.Statuses.Select(s => (s.Status, s.Flags)));
        Assert.Equal(43.5f, values.Analogs.Single().Value);
        Assert.Empty(values.Accums);
    }

    [Fact]
    public async Task RetroPicksTheLatestRowNotAfterTheTime()
    {
        // Status and analog have archive rows at several times, and the accum has one row a second
        // before the later status row. The reset clears the archives of 201:4, so old runs leave
        // no extra rows.
        await TmRows.ExecAsync("""
            INSERT INTO tms_status_archive VALUES (tms_tma(201, 4, 1), '2001-01-01 10:00', 1, 0), (tms_tma(201, 4, 1), '2001-01-01 10:30', 0, 4);
            INSERT INTO tms_analog_archive VALUES (tms_tma(201, 4, 1), '2001-01-01 10:00', 1, 0), (tms_tma(201, 4, 1), '2001-01-01 10:30', 2, 0),
                (tms_tma(201, 4, 1), '2001-01-01 11:00', 3, 0);
            INSERT INTO tms_accum_archive VALUES (tms_tma(201, 4, 1), '2001-01-01 10:29:59', 100, 0);
            """, reset: (201, 4));
        var client = await factory.SignInAsync("viewer");
        Task<TmValuesFromRetroResponse> At(string time) => client.GetTmAsync<TmValuesFromRetroResponse>(
            $"{new TmValuesFromRetroData().Route}?statuses=201:4:1&analogs=201:4:1&accums=201:4:1&time={time}");

        // A time equal to a row's time takes that row: status 0 with flags 4, analog 2, and the
        // accum row one second earlier with 100.
        var atRow = await At("2001-01-01T10:30:00");
        // Just before the analog's last row, the earlier row (value 2) still wins, so a row after
        // the requested time is never chosen.
        var between = await At("2001-01-01T10:59:59");
        // Before every archived row nothing matches, and each kind comes back with flags 2, the
        // same flags as an unknown tag in the values test.
        var before = await At("2001-01-01T09:00:00");

        Assert.Equal((0, 4, 2f, 100f), (atRow.Statuses[0].Status, atRow.Statuses[0].Flags, atRow.Analogs[0].Value, atRow.Accums[0].Value));
        Assert.Equal(2f, between.Analogs[0].Value);
        Assert.Equal((2, 2, 2), (before.Statuses[0].Flags, before.Analogs[0].Flags, before.Accums[0].Flags));
    }

    [Fact]
    public async Task ClassesListTheServersStatusAndAnalogClasses()
    {
        // Class 9402 is added to both class tables.
        await TmRows.ExecAsync("""
            INSERT INTO tms_status_class (id, name) VALUES (9402, 'Класс ТС') ON CONFLICT DO NOTHING;
            INSERT INTO tms_analog_class (id, name) VALUES (9402, 'Класс ТИ') ON CONFLICT DO NOTHING;
            """);
        var client = await factory.SignInAsync("viewer");

        var statusClasses = await client.GetTmAsync<TmStatusClassesResponse>(new TmStatusClassesData().Route);
        var analogClasses = await client.GetTmAsync<TmAnalogClassesResponse>(new TmAnalogClassesData().Route);

        Assert.Equal("Класс ТС", statusClasses.Classes.Single(c => c.Id == 9402).Name);
        Assert.Equal("Класс ТИ", analogClasses.Classes.Single(c => c.Id == 9402).Name);
        // Class 1 must also be listed, so each route returns more than the classes this test
        // added.
        Assert.Contains(statusClasses.Classes, c => c.Id == 1);
    }

    [Fact]
    public async Task StatusLookupFiltersByClassFlagsStateAndTimes()
    {
        // 1: on, unreliable+unacked, changed 5 min ago; 2: off, unacked, changed and updated 2 days ago; 3: on, changed a day ago.
        await TmRows.ExecAsync("""
            INSERT INTO tms_status (tma, class_id, status, flags, change_time, update_time) VALUES
                (tms_tma(201, 5, 1), 9403, 1, 9, localtimestamp - interval '5 minutes', localtimestamp - interval '1 minute'),
                (tms_tma(201, 5, 2), 9403, 0, 8, localtimestamp - interval '2 days', localtimestamp - interval '2 days'),
                (tms_tma(201, 5, 3), 9403, 1, 0, localtimestamp - interval '1 day', localtimestamp - interval '1 minute');
            """, reset: (201, 5));
        var client = await factory.SignInAsync("viewer");
        async Task<string> Find(string query)
        {
            // Adding 9499, which has no rows, shows that extra ids widen the filter without adding
            // rows. With only three matches, TotalCount equals the list length. The last character
            // of the address is the point number, since points here are single digits.
            var found = await client.GetTmAsync<TmStatusLookupResponse>($"{new TmStatusLookupData().Route}?classIds=9403,9499{query}");
            Assert.Equal(found.TotalCount, found.Statuses.Count);
            return string.Join(" ", found.Statuses.Select(s => s.TmAddr[^1]));
        }

        Assert.Equal("1 2 3", await Find(""));
        // flags acts as a mask whose bits must all be set. Mask 8 matches flags 9 and 8, mask 9
        // matches only 9, and flags 0 never matches.
        Assert.Equal("1 2", await Find("&flags=8"));
        Assert.Equal("1", await Find("&flags=9"));
        // s2Status=1 keeps the two rows whose status is 1.
        Assert.Equal("1 3", await Find("&s2Status=1"));
        // Option 0 keeps rows changed within the last N minutes (only the 5-minute row). Option 1
        // keeps rows changed longer ago (the 2-day and 1-day rows).
        Assert.Equal("1", await Find("&changeTimeOption=0&changeTimeMinutes=60"));
        Assert.Equal("2 3", await Find("&changeTimeOption=1&changeTimeMinutes=60"));
        // The update-time filter works the same way on update_time: only row 2 was updated more
        // than an hour ago.
        Assert.Equal("2", await Find("&updateTimeOption=1&updateTimeMinutes=60"));
        // An option given without minutes applies no time filter.
        Assert.Equal("1 2 3", await Find("&changeTimeOption=0"));
    }

    [Fact]
    public async Task AnalogLookupListsAThousandButCountsAll()
    {
        // Inserts 1005 analogs on their own RTU, with point numbers and values from 1 to 1005.
        await TmRows.ExecAsync("""
            INSERT INTO tms_analog (tma, class_id, value) SELECT tms_tma(202, 1, p), 9404, p FROM generate_series(1, 1005) p
            """, reset: (202, 1));
        var client = await factory.SignInAsync("viewer");

        var found = await client.GetTmAsync<TmAnalogLookupResponse>($"{new TmAnalogLookupData().Route}?classIds=9404");

        // The list is capped at 1000 while TotalCount still counts all 1005 matches. The first
        // entry is point 1, so the list starts at the lowest address.
        Assert.Equal((1005, 1000), (found.TotalCount, found.Analogs.Count));
        Assert.Equal(("202:1:1", 9404), (found.Analogs[0].TmAddr, found.Analogs[0].ClassId));
    }

    [Fact]
    public async Task AnalogAlarmsGiveSignExpressionAndActivityFromTheValue()
    {
        await InsertTagsAsync(6);
        // Deleting the alarms of 201:6:1 first leaves these three rows as the only ones for that
        // tag. The stored is_active values of the two compare alarms are the opposite of what the
        // current value 42.5 gives.
        await TmRows.ExecAsync("""
            DELETE FROM tms_analog_alarm WHERE tma = tms_tma(201, 6, 1);
            INSERT INTO tms_analog_alarm (tma, type, name, threshold_name, value, is_active) VALUES
                (tms_tma(201, 6, 1), 2, 'Выше', '> 40', 40, false), (tms_tma(201, 6, 1), 1, 'Ниже', '< 30', 30, true),
                (tms_tma(201, 6, 1), 0, 'Формула', 'U * 2 > 80', 0, true);
            """);
        var client = await factory.SignInAsync("viewer");

        var alarms = (await client.GetTmAsync<TmAnalogAlarmsResponse>($"{new TmAnalogAlarmsData().Route}?analog=201:6:1")).TmAlarms;
        // A two-part address is not a valid analog and gives 400.
        var bad = await client.GetAsync($"{new TmAnalogAlarmsData().Route}?analog=201:6");

        // With value 42.5, the '> 40' alarm is active and the '< 30' alarm is not, whatever
        // is_active says. Compare alarms carry the sign from their threshold and no expression.
        // Type 0 carries the threshold text as its expression and keeps is_active true.
        Assert.Equal([("Выше", 2, 40f, true, ">", null), ("Ниже", 1, 30f, false, "<", null), ("Формула", 0, 0f, true, null, "U * 2 > 80")],
            alarms.Select(a => (a.Name, a.Type, a.Value, a.IsActive, a.CompareSign, a.Expression)));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
    }

    [Fact]
    public async Task TagsWithBlockedEventsListOnlyBlockedTags()
    {
        // Of the two analogs, only the one with an event block time is blocked.
        await TmRows.ExecAsync("""
            INSERT INTO tms_analog (tma, name, event_block_time) VALUES (tms_tma(201, 7, 1), 'Блок', '2024-03-05 12:00'), (tms_tma(201, 7, 2), 'Нет', NULL);
            """, reset: (201, 7));
        var client = await factory.SignInAsync("viewer");

        var tags = (await client.GetTmAsync<TmTagsWithBlockedEventsResponse>(new TmTagsWithBlockedEventsData().Route)).Tags;

        // The list can hold blocked tags from other RTUs, so the test looks up its own address.
        var blocked = tags.Single(t => t.TmAddrString == "201:7:1");
        Assert.Equal(("Блок", new DateTime(2024, 3, 5, 12, 0, 0)), (blocked.Name, blocked.EventBlockTime));
        Assert.DoesNotContain(tags, t => t.TmAddrString == "201:7:2");
    }
}

/// <summary>
/// Shared by the test classes of this project for seeding rows with raw SQL and for JSON GET
/// requests.
/// </summary>
internal static class TmRows
{
    /// <summary>Runs the SQL, after deleting the tags, archive rows and alarms of RTU ch:rtu when <paramref name="reset"/> is given.</summary>
    public static async Task ExecAsync(string sql, object? param = null, (int Ch, int Rtu)? reset = null)
    {
        // Every call opens and disposes its own connection, so the deletes and the caller's SQL
        // always share one connection and run in that order.
        await using var db = OikWebFactory.OpenDatabase();
        // The pattern matches only a non-null reset and deconstructs it. The shift drops the low
        // 16 bits, so every row whose tma differs from tms_tma(ch, rtu, 0) only in those bits is
        // deleted from the three tag tables and their archives. Alarms, classes, channels and RTUs
        // are left untouched.
        if (reset is var (ch, rtu))
            await db.ExecuteAsync("""
                DELETE FROM tms_status WHERE tma >> 16 = tms_tma(@ch, @rtu, 0) >> 16;
                DELETE FROM tms_analog WHERE tma >> 16 = tms_tma(@ch, @rtu, 0) >> 16;
                DELETE FROM tms_accum WHERE tma >> 16 = tms_tma(@ch, @rtu, 0) >> 16;
                DELETE FROM tms_status_archive WHERE tma >> 16 = tms_tma(@ch, @rtu, 0) >> 16;
                DELETE FROM tms_analog_archive WHERE tma >> 16 = tms_tma(@ch, @rtu, 0) >> 16;
                DELETE FROM tms_accum_archive WHERE tma >> 16 = tms_tma(@ch, @rtu, 0) >> 16;
                """, new { ch, rtu });
        // Dapper binds the members of param to the @names in the SQL; null means the SQL takes no
        // parameters.
        await db.ExecuteAsync(sql, param);
    }

    /// <summary>
    /// GetFromJsonAsync throws on a non-success status, so this helper suits only calls that are
    /// expected to succeed. The ! assumes the body is not JSON null.
    /// </summary>
    public static async Task<T> GetTmAsync<T>(this HttpClient client, string url) => (await client.GetFromJsonAsync<T>(url))!;
}
