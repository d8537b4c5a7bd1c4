/*
 * Checks that event tags and archive filter templates are listed from their tables. It also checks
 * that posting notes sets, replaces and removes note rows on events, keyed by elix, and on user
 * actions, keyed by id. Each change is expected to be published on an MQTT topic. Rows are seeded
 * with fresh ids, and listings are filtered to them.
 */
using System.Net.Http.Json;
using System.Text;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using Belbeno.Oik.Web.Shared.Models;
using Dapper;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class EventNotesTests(OikWebFactory factory)
{
    [Fact]
    public async Task TagsAndArchiveFilterTemplates()
    {
        Guid[] ids = [Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()];
        // Tags go in as second then first and come back as first, second. The 'current' template,
        // whose last column is 3 rather than 4, is left out of the listing.
        await Rows.ExecAsync("""
            INSERT INTO oik_event_log_tags VALUES (@t2, 'second', 2), (@t1, 'first', 1);
            INSERT INTO oik_itembyguid_withname VALUES (@f1, 'unlocked-2', false, '<x/>', 2, 2, '{}', 4), (@f2, 'locked-1', true, '<y/>', 2, 1, '{}', 4), (@f3, 'current', true, '', 2, 0, '{}', 3), (@f4, 'unlocked-1', false, '<z/>', 2, 1, '{}', 4);
            """, new { t1 = ids[0], t2 = ids[1], f1 = ids[2], f2 = ids[3], f3 = ids[4], f4 = ids[5] });
        var op = await factory.SignInAsync("operator");
        var tags = (await op.Json<EventsTagsResponse>(new EventsTagsData().Route)).Tags.Where(t => ids.Contains(t.Id));
        var templates = (await op.Json<EventsArchiveFilterTemplatesResponse>(new EventsArchiveFilterTemplatesData().Route)).Templates.Where(t => ids.Contains(t.Id));
        await Rows.ExecAsync("DELETE FROM oik_event_log_tags WHERE id = ANY(@ids); DELETE FROM oik_itembyguid_withname WHERE id = ANY(@ids)", new { ids });

        Assert.Equal(["first", "second"], tags.Select(t => t.Name));
        // Unlocked templates come before the locked one.
        Assert.Equal([("unlocked-1", false, "<z/>", 2), ("unlocked-2", false, "<x/>", 2), ("locked-1", true, "<y/>", 2)], templates.Select(x => (x.Name, x.IsLocked, x.XmlContent, x.OwnerId)));
    }

    [Fact]
    public async Task NotesAreSetReplacedAndResetEachChangePublished()
    {
        // A random R and a large random id keep this test's notes apart from any others.
        var (tag, id, elix) = (Guid.NewGuid(), Random.Shared.NextInt64(1_000_000, long.MaxValue), new TmEventElixDto { R = (ulong)Random.Shared.NextInt64(), M = 7 });
        await Rows.ExecAsync("INSERT INTO oik_event_log_tags VALUES (@tag, 'checked', 1)", new { tag });
        var messages = new List<string>();
        // Both topics feed one list, which is read after the five posts; the subscriptions end
        // with the test.
        using var events = MqttBroker.Subscribe(MqttKnownTopic.TmEventNotes, p => messages.Add(Encoding.UTF8.GetString(p)));
        using var actions = MqttBroker.Subscribe(MqttKnownTopic.UserActionNotes, p => messages.Add(Encoding.UTF8.GetString(p)));
        var op = await factory.SignInAsync("operator");
        await using var db = OikWebFactory.OpenDatabase();
        async Task<(string?, Guid?, long)> Send(SetEventNotesRequest request) // note of the event, else of the user action; number of note rows
        {
            Assert.Equal(NoContent, (await op.PostAsJsonAsync(new SetEventNotesData().Route, request)).StatusCode);
            // Selecting from a single row with left joins always yields a row, giving nulls and a
            // count of 0 when no note exists.
            return await db.QuerySingleAsync<(string?, Guid?, long)>("""
                SELECT coalesce(e.note_comment, a.note_comment), e.note_tag_id, (SELECT count(*) FROM oik_event_log_notes WHERE elix = @e) + (SELECT count(*) FROM oik_user_actions_log_notes WHERE id = @id)
                FROM (SELECT 1) one LEFT JOIN oik_event_log_notes e ON e.elix = @e LEFT JOIN oik_user_actions_log_notes a ON a.id = @id
                """, new { e = elix.ToByteArray(), id });
        }

        (string?, Guid?, long)[] notes =
        [
            await Send(new() { Elix = elix, Comment = "first", TagId = tag }), await Send(new() { Elix = elix, Comment = "second", Time = DateTime.Now }),
            await Send(new() { Elix = elix }), await Send(new() { UserActionId = id, Comment = "done" }), await Send(new() { UserActionId = id, Comment = "" })
        ];
        await Rows.ExecAsync("DELETE FROM oik_event_log_tags WHERE id = @tag", new { tag });

        // The second post drops the tag it did not send, so a note is replaced whole. A post with
        // only the elix, or with an empty comment, deletes the row.
        Assert.Equal([("first", tag, 1), ("second", null, 1), (null, null, 0), ("done", null, 1), (null, null, 0)], notes);
        // One message per post is expected: three on the event and two on the user action.
        Assert.Equal(5, messages.Count(m => m.Contains($"\"R\":{elix.R},") || m.Contains($"\"Id\":{id},")));
        Assert.Contains(messages, m => m.Contains("\"TagName\":\"checked\""));
        // The request carries neither an elix nor a user action id, so it is refused.
        Assert.Equal(BadRequest, (await op.PostAsJsonAsync(new SetEventNotesData().Route, new SetEventNotesRequest { Comment = "x" })).StatusCode);
    }
}
