/*
 * Integration tests that drive the web app as signed-in users. Each test seeds its own alert rows
 * in oik_alerts and tag rows in tms_status and tms_analog on channel 105, RTU 3, then calls the
 * alert and acknowledgement routes as operator, admin or viewer. It then checks the HTTP answers,
 * the listed alerts and the stored flags. Alert rows are deleted by id before any assertion runs,
 * so a failing assertion still leaves them out of the database the collection shares. Alerts are
 * always matched by the ids the test inserted, which keeps rows from other tests out of every
 * comparison.
 */
using System.Net.Http.Json;
using Belbeno.Oik.Web.Shared.EndpointModels.Alerts;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Dapper;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

// Alerts, their removal and the acknowledgement of statuses and analogs (tags on channel 105, RTU 3).
[Collection(nameof(OikCollection))]
public class AlertsTests(OikWebFactory factory)
{
    /// <summary>
    /// Inserts three unacknowledged alerts with the given importance under fresh GUID ids, a minute
    /// apart: an active 'status' alert (tag type 1) and an active 'analog' alert (tag type 2), both
    /// on 105:3:1, and an inactive 'other' alert (tag type 1) on 105:3:2. The ids come back in
    /// insertion order, so ids[0] is 'status', ids[1] 'analog' and ids[2] 'other'.
    /// </summary>
    private static async Task<string[]> InsertAlertsAsync(int importance)
    {
        string[] ids = [Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString()];
        await Rows.ExecAsync("""
            INSERT INTO oik_alerts (id, importance, active, unack, tma, tag_type, name, time) VALUES
                (@a, @i, true, true, tms_tma(105, 3, 1), 1, 'status', '2099-01-01 10:00'), (@b, @i, true, true, tms_tma(105, 3, 1), 2, 'analog', '2099-01-01 10:01'),
                (@c, @i, false, true, tms_tma(105, 3, 2), 1, 'other', '2099-01-01 10:02');
            """, new { a = ids[0], b = ids[1], c = ids[2], i = importance });
        return ids;
    }

    /// <summary>
    /// Reads the whole alert list and keeps only the given ids, in the order the route lists them.
    /// </summary>
    private static async Task<List<AlertsResponse.Dto>> AlertsAsync(HttpClient client, string[] ids) =>
        (await client.Json<AlertsResponse>(new AlertsData().Route)).Alerts.Where(a => ids.Contains(a.Id)).ToList();

    /// <summary>
    /// The operator gets 403 on both remove routes, so ids[0] is still there when the admin removes
    /// it singly. The admin's batch then mixes an empty id and an unknown one with ids[1] and still
    /// gets 204, leaving only the 'other' alert.
    /// </summary>
    [Fact]
    public async Task AlertsAreListedAndRemovedWithTheAlertRightOnly()
    {
        var ids = await InsertAlertsAsync(Rows.Key());
        var (op, admin) = (await factory.SignInAsync("operator"), await factory.SignInAsync("admin"));

        var listed = await AlertsAsync(op, ids);
        System.Net.HttpStatusCode[] answers =
        [
            (await op.PostAsJsonAsync(new RemoveAlertData().Route, new RemoveAlertRequest { Id = ids[0] })).StatusCode,
            (await op.PostAsJsonAsync(new RemoveAlertsData().Route, new RemoveAlertsRequest { Ids = [ids[0]] })).StatusCode,
            (await admin.PostAsJsonAsync(new RemoveAlertData().Route, new RemoveAlertRequest { Id = ids[0] })).StatusCode,
            (await admin.PostAsJsonAsync(new RemoveAlertsData().Route, new RemoveAlertsRequest { Ids = ["", ids[1], "no such"] })).StatusCode,
        ];
        var left = await AlertsAsync(op, ids);
        await Rows.ExecAsync("DELETE FROM oik_alerts WHERE id = ANY(@ids)", new { ids });

        // The listing comes newest first: 'other' at 10:02, 'analog' at 10:01, 'status' at 10:00.
        // The inactive alert is listed too, and TmAddr is written as channel:rtu:point.
        Assert.Equal([("other", "105:3:2", false), ("analog", "105:3:1", true), ("status", "105:3:1", true)], listed.Select(a => (a.Name, a.TmAddr, a.IsActive)));
        // The stored wall-clock time comes back unchanged.
        Assert.Equal(new DateTime(2099, 1, 1, 10, 2, 0), listed[0].Time);
        Assert.Equal([Forbidden, Forbidden, NoContent, NoContent], answers);
        Assert.Equal([ids[2]], left.Select(a => a.Id));
    }

    /// <summary>
    /// Flag bit 8 marks a tag as unacknowledged, as the ack-all test counts it with flags &amp; 8.
    /// Status 105:3:1 starts at 9 = 8 + 1, and status 105:3:2 and analog 105:3:1 start at 8. Acking
    /// status 105:3:1 turns 9 into 1, keeping bit 1, and clears only the 'status' alert. The
    /// 'analog' alert on the same address stays unacked until the analog is acked.
    /// </summary>
    [Fact]
    public async Task AckClearsTheUnackedFlagOfTheListedTagsAndTheirAlerts()
    {
        var importance = Rows.Key();
        var ids = await InsertAlertsAsync(importance);
        await TmRows.ExecAsync("""
            INSERT INTO tms_status (tma, flags) VALUES (tms_tma(105, 3, 1), 9), (tms_tma(105, 3, 2), 8);
            INSERT INTO tms_analog (tma, flags) VALUES (tms_tma(105, 3, 1), 8);
            """, reset: (105, 3));
        var (op, viewer) = (await factory.SignInAsync("operator"), await factory.SignInAsync("viewer"));
        await using var db = OikWebFactory.OpenDatabase();
        // Reads the three flags in a fixed order: status 105:3:1, status 105:3:2, analog 105:3:1.
        Task<int[]> Flags() => db.QuerySingleAsync<int[]>(
            "SELECT ARRAY[(SELECT flags FROM tms_status WHERE tma = tms_tma(105, 3, 1)), (SELECT flags FROM tms_status WHERE tma = tms_tma(105, 3, 2)), (SELECT flags FROM tms_analog WHERE tma = tms_tma(105, 3, 1))]");
        // Picks the digest entry by this test's importance; Single fails if there is none or more
        // than one.
        async Task<bool> DigestUnacked() => (await viewer.Json<AlertsDigestResponse>(new AlertsDigestData().Route)).Alerts.Single(a => a.Importance == importance).IsActiveUnacked;

        var forbidden = (await viewer.PostAsJsonAsync(new AckData().Route, new AckRequest { Statuses = "105:3:1" })).StatusCode;
        // One bad address in the list gets 400, and the flags read right after are still [9, 8,
        // 8]. So the valid 105:3:1 in the same request is not acked either.
        var (badAddr, before) = ((await op.PostAsJsonAsync(new AckData().Route, new AckRequest { Statuses = "105:3:1,105:3:0" })).StatusCode, await Flags());
        Assert.Equal(NoContent, (await op.PostAsJsonAsync(new AckData().Route, new AckRequest { Statuses = "105:3:1" })).StatusCode);
        var (afterStatus, alertsAfterStatus, digestAfterStatus) = (await Flags(), await AlertsAsync(op, ids), await DigestUnacked());
        Assert.Equal(NoContent, (await op.PostAsJsonAsync(new AckData().Route, new AckRequest { Analogs = "105:3:1" })).StatusCode);
        var (afterAnalog, digestAfterAnalog) = (await Flags(), await DigestUnacked());
        await Rows.ExecAsync("DELETE FROM oik_alerts WHERE id = ANY(@ids)", new { ids });

        Assert.Equal((Forbidden, BadRequest), (forbidden, badAddr));
        Assert.Equal([9, 8, 8], before);
        Assert.Equal([1, 8, 8], afterStatus);
        Assert.Equal([("other", true), ("analog", true), ("status", false)], alertsAfterStatus.Select(a => (a.Name, a.IsUnacked)));
        // After the status ack the active 'analog' alert is still unacked, so the digest shows
        // true. After the analog ack only the inactive 'other' alert is unacked, and the digest
        // turns false.
        Assert.Equal((true, false), (digestAfterStatus, digestAfterAnalog));
        Assert.Equal([1, 8, 0], afterAnalog);
    }

    /// <summary>
    /// Ack-all is checked over the whole tables, not just 105:3: no status or analog may keep bit
    /// 8. The analog's 12 = 8 + 4 must end as 4, so only bit 8 is cleared. Every alert of this
    /// test, the inactive one too, must end acknowledged.
    /// </summary>
    [Fact]
    public async Task AckAllClearsEveryStatusAndAnalog()
    {
        var ids = await InsertAlertsAsync(Rows.Key());
        await TmRows.ExecAsync("""
            INSERT INTO tms_status (tma, flags) VALUES (tms_tma(105, 3, 1), 9), (tms_tma(105, 3, 2), 8);
            INSERT INTO tms_analog (tma, flags) VALUES (tms_tma(105, 3, 1), 12);
            """, reset: (105, 3));
        var (op, viewer) = (await factory.SignInAsync("operator"), await factory.SignInAsync("viewer"));

        // Both calls post with no body.
        var forbidden = (await viewer.PostAsync(new AckAllData().Route, null)).StatusCode;
        var done = (await op.PostAsync(new AckAllData().Route, null)).StatusCode;
        await using var db = OikWebFactory.OpenDatabase();
        var unacked = await db.QuerySingleAsync<long>("SELECT (SELECT count(*) FROM tms_status WHERE flags & 8 <> 0) + (SELECT count(*) FROM tms_analog WHERE flags & 8 <> 0)");
        var flags = await db.QuerySingleAsync<int>("SELECT flags FROM tms_analog WHERE tma = tms_tma(105, 3, 1)");
        var alerts = await AlertsAsync(op, ids);
        await Rows.ExecAsync("DELETE FROM oik_alerts WHERE id = ANY(@ids)", new { ids });

        Assert.Equal((Forbidden, NoContent), (forbidden, done));
        Assert.Equal((0L, 4), (unacked, flags));
        Assert.All(alerts, a => Assert.False(a.IsUnacked));
    }
}
