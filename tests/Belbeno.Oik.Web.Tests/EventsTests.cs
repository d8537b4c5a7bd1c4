/*
 * Exercises the event endpoints: the current elix and the latest N events, the archive that merges
 * event-log and user-action rows by time, each archive filter, and the cap on archive size. Rows
 * are written at T, a time far ahead shifted by a random number of minutes, so the range T to T+1h
 * holds only this test's rows. Each test deletes them by time before asserting. Archive builds the
 * query from the range plus any filter string.
 */
using System.Net.Http.Json;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using Dapper;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

// Event log, user actions and their archive; rows at a time of the test's own far ahead, tags on channel 105.
[Collection(nameof(OikCollection))]
public class EventsTests(OikWebFactory factory)
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own T. The shift of up to about
    /// 2,000,000,000 minutes, some 3,800 years, stays within DateTime's range.
    /// </summary>
    private readonly DateTime T = new DateTime(2100, 1, 1).AddMinutes(Rows.Key());

    /// <summary>
    /// The s format writes each time as yyyy-MM-ddTHH:mm:ss, with no fraction or zone.
    /// </summary>
    private static string Archive(DateTime start, DateTime end, string query = "") =>
        $"{new EventsArchiveData().Route}?startTime={start:s}&endTime={end:s}&{query}";

    /// <summary>
    /// Rows are named by their text, which must be unique because it keys a dictionary in the
    /// filter test.
    /// </summary>
    private static string Label(SharedEventDto e) => e.Text;

    [Fact]
    public async Task LatestEventsCountBackFromTheCurrentElix()
    {
        await Rows.ExecAsync("INSERT INTO tms_event_log (time, type, text) VALUES (@T, 1, 'first'), (@T, 1, 'second'), (@T, 1, 'third')", new { T });
        var viewer = await factory.SignInAsync("viewer");
        await using var db = OikWebFactory.OpenDatabase();
        // Read after the insert, so last is the m of 'third' and total counts every event row.
        var (last, total) = await db.QuerySingleAsync<(long, long)>("SELECT max(m), count(*) FROM tms_event_log");

        var elix = (await viewer.Json<EventsElixResponse>(new EventsElixData().Route)).Elix;
        // Quantity 2 gives the two newest events, oldest first.
        var latest = (await viewer.Json<EventsLatestResponse>($"{new EventsLatestData().Route}?quantity=2")).Events;
        var all = (await viewer.Json<EventsLatestResponse>($"{new EventsLatestData().Route}?quantity=9999")).Events; // wraps past the start
        var zero = await viewer.StatusAsync($"{new EventsLatestData().Route}?quantity=0");
        await Rows.ExecAsync("DELETE FROM tms_event_log WHERE time = @T", new { T });

        // R is 1, and M equals the newest m.
        Assert.Equal((1ul, (ulong)last), (elix.R, elix.M));
        Assert.Equal([("second", last - 1), ("third", last)], latest.Select(e => (e.Text, (long)e.Elix!.M)));
        // A quantity beyond the row count returns every row, still ending at the newest.
        Assert.Equal((total, "third"), (all.Count, all[^1].Text));
        Assert.Equal(BadRequest, zero);
    }

    [Fact]
    public async Task ArchiveMergesEventsAndUserActionsByTime()
    {
        // Events sit at T and T+2min and user actions at T+1min and T+3min, so the merge must
        // interleave them.
        await Rows.ExecAsync("""
            INSERT INTO tms_event_log (time, type, importance, tag_type, tma, name, text) VALUES (@T + interval '2 minutes', 1, 2, 1, tms_tma(105, 1, 1), 'Q1', 'e2'), (@T, 2, 3, NULL, NULL, '', 'e0');
            INSERT INTO tms_user_action_log (time, category, user_name, text) VALUES (@T + interval '1 minute', 1, 'operator', 'u1'), (@T + interval '3 minutes', 0, 'admin', 'u3');
            """, new { T });
        var op = await factory.SignInAsync("operator");

        var archive = await op.Json<EventsArchiveResponse>(Archive(T, T.AddHours(1)));
        // A start after the end is refused.
        var reversed = await op.StatusAsync(Archive(T.AddHours(1), T));
        await Rows.ExecAsync("DELETE FROM tms_event_log WHERE time >= @T; DELETE FROM tms_user_action_log WHERE time >= @T", new { T });

        Assert.Equal((4, 4), (archive.Count, archive.TotalCount));
        Assert.Equal(["e0", "u1", "e2", "u3"], archive.Events.Select(Label));
        var (e2, u3) = (archive.Events[2], archive.Events[3]);
        // tms_tma(105, 1, 1) comes back as the address 105:1:1. Events carry no user action id,
        // and user actions carry no elix.
        Assert.Equal(("105:1:1", "Q1", 2, (long?)null), (e2.TmAddr, e2.Name, e2.Importance, e2.UserActionId));
        Assert.Equal(("admin", true, (object?)null), (u3.UserName, u3.UserActionId > 0, (object?)u3.Elix));
        Assert.Equal(BadRequest, reversed);
    }

    [Fact]
    public async Task EachArchiveFilterNarrowsTheResult()
    {
        var tag = Guid.NewGuid();
        // The upsert gives status 105:1:1 class 2 whether or not the row already exists.
        await Rows.ExecAsync("""
            INSERT INTO tms_status (tma, name, class_id) VALUES (tms_tma(105, 1, 1), 'Q1', 2) ON CONFLICT (tma) DO UPDATE SET class_id = 2;
            INSERT INTO oik_event_log_tags VALUES (@tag, 'filtered', 1);
            INSERT INTO tms_event_log (time, type, importance, tag_type, tma, text, from_reserve) VALUES
                (@T + interval '1 minute', 1, 1, 1, tms_tma(105, 1, 1), 'e1', false), (@T + interval '2 minutes', 2, 3, 2, tms_tma(105, 1, 1), 'e2', false),
                (@T + interval '3 minutes', 32, 0, NULL, NULL, 'e3', true), (@T + interval '4 minutes', 1, 2, 1, tms_tma(105, 2, 5), 'e4', false);
            INSERT INTO tms_user_action_log (time, category, user_name, tag_type, tma, text) VALUES
                (@T + interval '5 minutes', 1, 'operator', 1, tms_tma(105, 1, 1), 'u5'), (@T + interval '6 minutes', 0, 'operator', NULL, NULL, 'u6');
            """, new { T, tag });
        var op = await factory.SignInAsync("operator");
        // Keyed by text to find each row's elix or user action id for the notes.
        var all = (await op.Json<EventsArchiveResponse>(Archive(T, T.AddHours(1)))).Events.ToDictionary(Label);
        // Notes as the project writes them: on events by elix, on user actions by id.
        foreach (var note in new SetEventNotesRequest[]
                 {
                     new() { Elix = all["e1"].Elix, Comment = "checked", TagId = tag }, new() { Elix = all["e4"].Elix, Time = T },
                     new() { UserActionId = all["u5"].UserActionId, Comment = "done", Time = T },
                 })
            Assert.Equal(NoContent, (await op.PostAsJsonAsync(new SetEventNotesData().Route, note)).StatusCode);

        (string Query, string Expected)[] cases =
        [
            ("", "e1 e2 e3 e4 u5 u6"), ("types=1", "e1 e4 u5 u6"), ("importances=8", "e2 u5 u6"), ("statuses=105:1:1", "e1 u5"),
            ("analogs=105:1:1", "e2"), ("statusClassIds=2", "e1 u5"), ("userActionsCategories=Login,Unknown", "e1 e2 e3 e4 u6"),
            ("source=1", "e1 e2 e3 e4"), ("source=2", "u5 u6"), ("excludeFromReserve=true", "e1 e2 e4 u5 u6"),
            ("hasNoteComment=true", "e1 u5"), ("hasNoteComment=false", "e2 e3 e4 u6"), ("hasNoteTime=true", "e4 u5"),
            ($"noteTagIds={tag}", "e1"), ("equipment=1", "e1 e2 u5"), ("equipment=2:105", "e4"), ("types=2&equipment=1:105,7", "e2 u5"),
        ];
        // Traces: types=1 keeps events e1 and e4 but all user actions. userActionsCategories keeps
        // every event and drops u5, which has category 1. excludeFromReserve drops e3, the only
        // reserve row, and hasNoteTime finds e4 and u5.
        var answers = new List<(string, string)>();
        foreach (var (query, _) in cases)
            answers.Add((query, string.Join(" ", (await op.Json<EventsArchiveResponse>(Archive(T, T.AddHours(1), query))).Events.Select(Label))));
        var notes = (await op.Json<EventsArchiveResponse>(Archive(T, T.AddHours(1), "hasNoteComment=true"))).Events.Select(e => e.NoteComment);
        await Rows.ExecAsync("""
            DELETE FROM oik_event_log_notes WHERE note_tag_id = @tag OR note_time = @T; DELETE FROM oik_user_actions_log_notes WHERE note_time = @T;
            DELETE FROM tms_event_log WHERE time >= @T; DELETE FROM tms_user_action_log WHERE time >= @T;
            DELETE FROM tms_status WHERE tma = tms_tma(105, 1, 1); DELETE FROM oik_event_log_tags WHERE id = @tag;
            """, new { T, tag });

        // Comparing whole lists shows the query whose result differs.
        Assert.Equal(cases, answers);
        Assert.Equal(["checked", "done"], notes);
    }

    [Fact]
    public async Task ArchiveIsCappedAt1000WithTheTotalCount()
    {
        // 600 events sit at even seconds 2 to 1200 and 401 user actions at odd seconds 3 to 803,
        // giving 1001 rows within the first 20 minutes.
        await Rows.ExecAsync("""
            INSERT INTO tms_event_log (time, type, text) SELECT @T + make_interval(secs => 2 * i), 1, 'e' || i FROM generate_series(1, 600) i;
            INSERT INTO tms_user_action_log (time, category, user_name, text) SELECT @T + make_interval(secs => 2 * i + 1), 8, 'admin', 'u' || i FROM generate_series(1, 401) i;
            """, new { T });
        var op = await factory.SignInAsync("operator");

        var archive = await op.Json<EventsArchiveResponse>(Archive(T, T.AddHours(1)));
        await Rows.ExecAsync("DELETE FROM tms_event_log WHERE time >= @T; DELETE FROM tms_user_action_log WHERE time >= @T", new { T });

        // Only 1000 rows are sent, while TotalCount still counts all 1001.
        Assert.Equal((1000, 1001, 1000), (archive.Count, archive.TotalCount, archive.Events.Count));
        Assert.Equal(("e1", "e599"), (archive.Events[0].Text, archive.Events[^1].Text)); // the latest, e600, is left out
        // The kept rows stay in time order across both sources.
        Assert.Equal(archive.Events.OrderBy(e => e.Time), archive.Events);
    }
}
