/*
 * Tests for the tree routes that list channels, one channel's RTUs, and one RTU's names and tags.
 * Tests that need data seed channel 231 through InsertChannelAsync, query as viewer, and remove
 * the channel through DeleteChannelAsync before asserting, so a failing assertion does not leave
 * it behind. Range checks on channelId and rtuId are tested without any seeding.
 */
using System.Net;
using Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class TmTreeTests(OikWebFactory factory)
{
    /// <summary>Channel 231 with RTUs 1 and 2 and a status, two analogs and an accum on RTU 1.</summary>
    private static Task InsertChannelAsync() => TmRows.ExecAsync("""
        DELETE FROM tms_rtu WHERE ch = 231;
        DELETE FROM tms_channel WHERE ch = 231;
        INSERT INTO tms_channel VALUES (231, 'Канал теста');
        INSERT INTO tms_rtu VALUES (231, 2, 'КП 2'), (231, 1, 'КП 1');
        INSERT INTO tms_status (tma, name, status) VALUES (tms_tma(231, 1, 5), 'Q5', 1);
        INSERT INTO tms_analog (tma, name, value) VALUES (tms_tma(231, 1, 9), 'I', 9), (tms_tma(231, 1, 3), 'U', 3);
        INSERT INTO tms_accum (tma, name, value) VALUES (tms_tma(231, 1, 1), 'W', 11);
        """, reset: (231, 1));

    /// <summary>
    /// Removes everything InsertChannelAsync added, including the tags of 231:1 through the reset.
    /// </summary>
    private static Task DeleteChannelAsync() => TmRows.ExecAsync("DELETE FROM tms_rtu WHERE ch = 231; DELETE FROM tms_channel WHERE ch = 231", reset: (231, 1));

    [Fact]
    public async Task TreeListsChannelsAndTheirRtus()
    {
        await InsertChannelAsync();
        var client = await factory.SignInAsync("viewer");

        var channels = await client.GetTmAsync<TmChannelsResponse>(new TmChannelsData().Route);
        var all = await client.GetTmAsync<TmChannelsAndRtusResponse>(new TmChannelsAndRtusData().Route);
        // channelId limits the answer to one channel, and the answer also carries that channel's
        // name.
        var rtus = await client.GetTmAsync<TmRtusResponse>($"{new TmRtusData().Route}?channelId=231");
        await DeleteChannelAsync();

        Assert.Equal("Канал теста", channels.Channels.Single(c => c.ChannelId == 231).Name);
        Assert.Equal(["Канал теста"], all.Channels.Where(c => c.ChannelId == 231).Select(c => c.Name));
        // RTUs come back sorted by id, 1 before 2, despite the insert order.
        Assert.Equal(["КП 1", "КП 2"], all.Rtus.Where(r => r.ChannelId == 231).Select(r => r.Name));
        Assert.Equal("Канал теста", rtus.ChannelName);
        Assert.Equal([(231, 1), (231, 2)], rtus.Rtus.Select(r => (r.ChannelId, r.RtuId)));
    }

    [Fact]
    public async Task TreeGivesNamesAndTagsOfOneRtu()
    {
        await InsertChannelAsync();
        var client = await factory.SignInAsync("viewer");
        var query = "?channelId=231&rtuId=1";

        var categories = await client.GetTmAsync<TmCategoriesResponse>(new TmCategoriesData().Route + query);
        var statuses = await client.GetTmAsync<TmStatusesResponse>(new TmStatusesData().Route + query);
        var analogs = await client.GetTmAsync<TmAnalogsResponse>(new TmAnalogsData().Route + query);
        var accums = await client.GetTmAsync<TmAccumsResponse>(new TmAccumsData().Route + query);
        // An RTU with no rows gives an empty name and an empty list, not an error.
        var otherRtu = await client.GetTmAsync<TmStatusesResponse>($"{new TmStatusesData().Route}?channelId=231&rtuId=7");
        await DeleteChannelAsync();

        Assert.Equal((231, "Канал теста", 1, "КП 1"), (categories.ChannelId, categories.ChannelName, categories.RtuId, categories.RtuName));
        Assert.Equal(("КП 1", "231:1:5", "Q5", 1), (statuses.RtuName, statuses.Statuses.Single().TmAddr, statuses.Statuses[0].Name, statuses.Statuses[0].Status));
        // Analogs come back by point, 3 then 9.
        Assert.Equal([("231:1:3", 3f), ("231:1:9", 9f)], analogs.Analogs.Select(a => (a.TmAddr, a.Value)));
        Assert.Equal(("Канал теста", 11f), (accums.ChannelName, accums.Accums.Single().Value));
        Assert.Equal(("", 0), (otherRtu.RtuName, otherRtu.Statuses.Count));
    }

    [Fact]
    public async Task OutOfRangeChannelOrRtuIsAValidationError()
    {
        var client = await factory.SignInAsync("viewer");

        // 255 is outside the accepted channel range and gives 400.
        var channel = await client.GetAsync($"{new TmRtusData().Route}?channelId=255");
        // The error body names rtuId, so rtuId 0 is among the rejected values.
        var rtu = await client.GetAsync($"{new TmAnalogsData().Route}?channelId=0&rtuId=0");

        Assert.Equal((HttpStatusCode.BadRequest, HttpStatusCode.BadRequest), (channel.StatusCode, rtu.StatusCode));
        Assert.Contains("rtuId", await rtu.Content.ReadAsStringAsync());
    }
}
