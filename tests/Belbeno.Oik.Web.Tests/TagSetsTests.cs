/*
 * Checks tag lists and named tag sets. Each test writes its tags through TmRows, passing the
 * channel and RTU it uses as reset, then reads values through GetTmAsync. Named sets are made and
 * removed by the private Create and Delete helpers. FetchAll answers every tag of a set, while
 * FetchUpdated answers only the tags changed since that set's previous fetch, so the order of
 * fetches within a test matters.
 */
using System.Net;
using System.Net.Http.Json;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class TagSetsTests(OikWebFactory factory)
{
    [Fact]
    public async Task TagListsShowTheUsersOwnAndPublicLists()
    {
        // The fixed ids are deleted first, so a rerun does not fail on rows left from before.
        await TmRows.ExecAsync("""
            DELETE FROM oik_tmtag_list WHERE id IN (940001, 940002, 940003);
            INSERT INTO oik_tmtag_list VALUES (940001, 'Свой', false, 3, '{}'), (940002, 'Общий', true, 1, '{}'), (940003, 'Чужой', false, 1, '{}');
            """);
        var viewer = await factory.SignInAsync("viewer");

        var lists = (await viewer.GetTmAsync<TmTagListsResponse>(new TmTagListsData().Route)).Lists;
        await TmRows.ExecAsync("DELETE FROM oik_tmtag_list WHERE id IN (940001, 940002, 940003)");

        // The viewer sees the public list and the private list whose fourth column is 3, but not
        // the private one with 1. The expected order puts the public list first, not the lower id.
        Assert.Equal([(940002, "Общий", true), (940001, "Свой", false)],
            lists.Where(l => l.Id > 940000).Select(l => (l.Id, l.Name, l.IsPublic)));
    }

    [Fact]
    public async Task TagListGivesItsTagsValuesButNotAnotherUsersPrivateList()
    {
        // This list is private, with 2 in its fourth column. Its Statuses and Analogs arrays each
        // name the tag 101:8:1.
        await TmRows.ExecAsync("""
            DELETE FROM oik_tmtag_list WHERE id = 940004; -- lists keep tmas as uint (channel 101: tma positive)
            INSERT INTO oik_tmtag_list VALUES (940004, 'Список оператора', false, 2, json_build_object(
                'Statuses', json_build_array(tms_tma(101, 8, 1)), 'Analogs', json_build_array(tms_tma(101, 8, 1)))::text);
            INSERT INTO tms_status (tma, name, status) VALUES (tms_tma(101, 8, 1), 'Q1', 1);
            INSERT INTO tms_analog (tma, name, value, unit) VALUES (tms_tma(101, 8, 1), 'U', 10.5, 'кВ');
            """, reset: (101, 8));
        var route = $"{new TmTagListData().Route}?id=940004";

        var list = await (await factory.SignInAsync("operator")).GetTmAsync<TmTagListResponse>(route);
        var other = await (await factory.SignInAsync("viewer")).GetAsync(route);

        // The stored tma comes back as the address text 101:8:1.
        Assert.Equal(("Список оператора", "101:8:1", "Q1", 1), (list.Name, list.Statuses.Single().TmAddr, list.Statuses[0].Name, list.Statuses[0].Status));
        Assert.Equal(("U", 10.5f, "кВ"), (list.Analogs.Single().Name, list.Analogs[0].Value, list.Analogs[0].Unit));
        // The list JSON has no Accums key, so the answer has no accumulators.
        Assert.Empty(list.Accums);
        // The viewer gets NotFound, not Forbidden, for another user's private list.
        Assert.Equal(HttpStatusCode.NotFound, other.StatusCode);
    }

    [Fact]
    public async Task NamedSetFetchesAllThenOnlyValuesChangedSinceTheLastFetch()
    {
        await TmRows.ExecAsync("INSERT INTO tms_analog (tma, value) VALUES (tms_tma(201, 9, 1), 1), (tms_tma(201, 9, 2), 2)", reset: (201, 9));
        var client = await factory.SignInAsync("viewer");
        var name = Guid.NewGuid().ToString();
        Task<TmTagNamedSetFetchUpdatedResponse> Updated() =>
            client.GetTmAsync<TmTagNamedSetFetchUpdatedResponse>($"{new TmTagNamedSetFetchUpdatedData().Route}?nameAnalogs={name}");

        // Create must succeed before the fetches. After it, FetchAll answers both tags and the
        // next FetchUpdated answers none, because nothing has changed yet.
        await Create(client, name, TmTagType.Analog, "201:9:1,201:9:2");
        var all = await client.GetTmAsync<TmTagNamedSetFetchAllResponse>($"{new TmTagNamedSetFetchAllData().Route}?nameAnalogs={name}");
        var unchanged = await Updated();
        // Only 201:9:2 changes, to 5. The next fetch answers just that tag, and the one after it
        // answers nothing.
        await TmRows.ExecAsync("UPDATE tms_analog SET value = 5 WHERE tma = tms_tma(201, 9, 2)");
        var changed = await Updated();
        var again = await Updated();

        Assert.Equal([("201:9:1", 1f), ("201:9:2", 2f)], all.Analogs.Select(a => (a.TmAddr, a.Value)));
        Assert.Empty(unchanged.Analogs);
        Assert.Equal(("201:9:2", 5f), (changed.Analogs.Single().TmAddr, changed.Analogs[0].Value));
        Assert.Empty(again.Analogs);
    }

    [Fact]
    public async Task NamedSetsOfStatusesAndAccumsAreFetchedUntilDeleted()
    {
        await TmRows.ExecAsync("""
            INSERT INTO tms_status (tma, status, flags) VALUES (tms_tma(201, 10, 1), 1, 8);
            INSERT INTO tms_accum (tma, value) VALUES (tms_tma(201, 10, 1), 70);
            """, reset: (201, 10));
        var client = await factory.SignInAsync("viewer");
        var (statuses, accums) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        var fetch = $"{new TmTagNamedSetFetchUpdatedData().Route}?nameStatuses={statuses}&nameAccums={accums}";

        // The set naming 201:0:1 is refused with BadRequest, and the body names that address.
        // Because the request fails, the same name is still free for the Create below.
        var bad = await client.PostAsJsonAsync(new TmTagNamedSetCreateData().Route,
            new TmTagNamedSetCreateRequest { Name = statuses, TmType = TmTagType.Status, TmTags = "201:10:1,201:0:1" });
        await Create(client, statuses, TmTagType.Status, "201:10:1");
        await Create(client, accums, TmTagType.Accum, "201:10:1");
        // One fetch names both sets and answers the status with flags 8 and the accumulator at 70.
        var first = await client.GetTmAsync<TmTagNamedSetFetchUpdatedResponse>(fetch);
        var deleted = await Delete(client, statuses, TmTagType.Status);
        // A second delete of the same set answers NotFound.
        var deletedAgain = await Delete(client, statuses, TmTagType.Status);
        // The status flags change after the delete, yet FetchAll finds no statuses under the
        // deleted name, while the accum set still answers its one tag.
        await TmRows.ExecAsync("UPDATE tms_status SET flags = 0 WHERE tma = tms_tma(201, 10, 1)");
        var afterDelete = await client.GetTmAsync<TmTagNamedSetFetchAllResponse>(
            $"{new TmTagNamedSetFetchAllData().Route}?nameStatuses={statuses}&nameAccums={accums}");

        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Contains("201:0:1", await bad.Content.ReadAsStringAsync());
        Assert.Equal(("201:10:1", 1, 8, 70f), (first.Statuses.Single().TmAddr, first.Statuses[0].Status, first.Statuses[0].Flags, first.Accums.Single().Value));
        Assert.Equal((HttpStatusCode.NoContent, HttpStatusCode.NotFound), (deleted, deletedAgain));
        Assert.Equal((0, 1), (afterDelete.Statuses.Count, afterDelete.Accums.Count));
        Assert.Equal(HttpStatusCode.NotFound, await Delete(client, Guid.NewGuid().ToString(), TmTagType.Accum));
    }

    /// <summary>
    /// EnsureSuccessStatusCode throws on any refusal, so a failed setup stops the test here.
    /// </summary>
    private static async Task Create(HttpClient client, string name, TmTagType type, string tags) =>
        (await client.PostAsJsonAsync(new TmTagNamedSetCreateData().Route,
            new TmTagNamedSetCreateRequest { Name = name, TmType = type, TmTags = tags })).EnsureSuccessStatusCode();

    /// <summary>
    /// Delete returns only the status code, so callers can compare NoContent and NotFound.
    /// </summary>
    private static async Task<HttpStatusCode> Delete(HttpClient client, string name, TmTagType type) =>
        (await client.PostAsJsonAsync(new TmTagNamedSetDeleteData().Route, new TmTagNamedSetDeleteRequest { Name = name, TmType = type })).StatusCode;
}
