/*
 * Each test seeds rows through Rows, signs in, reads the endpoints and removes its rows before
 * asserting. Some rows here are keyed by fixed ids, such as server settings id 100 and user 2.
 * Seeding therefore upserts or deletes first so a test starts from a known state whatever earlier
 * runs left behind.
 */
using System.Net.Http.Json;
using Belbeno.Oik.Web.Shared.EndpointModels.Alerts;
using Belbeno.Oik.Web.Shared.EndpointModels.Maps;
using Belbeno.Oik.Web.Shared.EndpointModels.Model;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;
using Belbeno.Oik.Web.Shared.EndpointModels.Storage;
using Belbeno.Oik.Web.Util;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

// Settings, maps, the model, the alerts digest and the upload.
[Collection(nameof(OikCollection))]
public class SettingsTests(OikWebFactory factory)
{
    [Fact]
    public async Task SettingsOfTheServerAndOfTheUser()
    {
        var key = Rows.Key();
        // ON CONFLICT keeps the seed working when id 100 or user 2 already has a row. The grid XML
        // gives Time display index 2 and visible, and Name display index 1 with IsVisible 0.
        await Rows.ExecAsync("""
            INSERT INTO oik_itembynumid VALUES (100, '{"theme":"dark"}') ON CONFLICT (id) DO UPDATE SET json1 = EXCLUDED.json1;
            INSERT INTO oik_user VALUES (2, '{"lang":"ru"}') ON CONFLICT (userid) DO UPDATE SET json2 = EXCLUDED.json2;
            DELETE FROM oik_uisettings WHERE ownerid = 2;
            INSERT INTO oik_uisettings VALUES ('AlertsGridSettings', 2,
              '<root><columns><column UniqueName="Time" DisplayIndex="2" IsVisible="True"/><column UniqueName="Name" DisplayIndex="1" IsVisible="0"/></columns></root>');
            INSERT INTO oik_sch_customizations VALUES (@key, 'dash', 110, '#f00');
            """, new { key });
        var op = await factory.SignInAsync("operator");
        // Global and user settings come back as the stored JSON strings, unparsed.
        var (global, user) = (await op.GetStringAsync(new GlobalSettingsData().Route), await op.GetStringAsync(new UserSettingsData().Route));
        var grid = await op.Json<GridSettingsResponse>(new GridSettingsData().Route);
        var custom = (await op.Json<SchemeCustomizationsResponse>(new SchemeCustomizationsData().Route)).Customizations.Single(c => c.CustomizationId == key);
        // Cleanup clears the whole oik_itembynumid table and user 2's rows. That is why the later
        // user settings request finds nothing.
        await Rows.ExecAsync("""
            DELETE FROM oik_itembynumid; DELETE FROM oik_user WHERE userid = 2; DELETE FROM oik_uisettings WHERE ownerid = 2;
            DELETE FROM oik_sch_customizations WHERE customization_id = @key;
            """, new { key });

        Assert.Equal(("{\"theme\":\"dark\"}", "{\"lang\":\"ru\"}"), (global, user));
        // "True" reads as visible and "0" as hidden. Columns keep their order in the XML, not
        // their DisplayIndex order.
        Assert.Equal([("Time", 2, true), ("Name", 1, false)], grid.Alerts.Select(c => (c.UniqueName, c.DisplayIndex, c.IsVisible)));
        // Only AlertsGridSettings was stored, so the events archive grid is empty.
        Assert.Empty(grid.EventsArchive);
        Assert.Equal(("dash", 110, "#f00"), (custom.Value, custom.VoltageLevel, custom.Color));
        Assert.Equal(NoContent, await op.StatusAsync(new UserSettingsData().Route)); // no settings stored
        Assert.Equal("/", (await op.Json<AppConfigResponse>(new AppConfigData().Route)).HomePageUri);
    }

    [Fact]
    public async Task MapsAndOneMap()
    {
        var id = Rows.Key();
        // The values are given by position and are read back below as source 2, zoom min 3, zoom
        // max 18, zoom 10 and the centre latitude and longitude.
        await Rows.ExecAsync("INSERT INTO oik_map VALUES (@id, 2, 3, 18, 10, 55.75, 37.62)", new { id });
        var op = await factory.SignInAsync("operator");

        var map = await op.Json<MapResponse>($"{new MapData().Route}?id={id}");
        var maps = (await op.Json<MapsResponse>(new MapsData().Route)).Maps;
        await Rows.ExecAsync("DELETE FROM oik_map WHERE mapid = @id", new { id });

        Assert.Equal((id, 2, 3, 18, 10, 55.75, 37.62), (map.MapId, map.SourceId, map.ZoomMin, map.ZoomMax, map.Zoom, map.CenterLatitude, map.CenterLongitude));
        Assert.Contains(maps, m => m.MapId == id && m.ZoomMax == 18);
        // After the DELETE, the same map id answers NotFound.
        Assert.Equal(NotFound, await op.StatusAsync($"{new MapData().Route}?id={id}"));
    }

    [Fact]
    public async Task ModelAnswersInRequestOrder()
    {
        // tma is a random number from 1 << 24 (16777216) up to int.MaxValue - 1. It keys both the
        // status row and the binding that links it to scheme s.
        var (eq, s, tma) = (Guid.NewGuid(), Rows.Key(), Random.Shared.Next(1 << 24, int.MaxValue));
        await Rows.ExecAsync("""
            INSERT INTO oik_cim_equipment VALUES (@eq, 'Q1', @s, 1, 10); INSERT INTO oik_cur_ts VALUES (@tma, '1:2:3', 'Выключатель');
            INSERT INTO oik_sch_bindings VALUES (0, @s, 1, 10, @tma, 1, 'main', '', NULL, NULL, NULL, 1);
            """, new { eq, s, tma });
        var op = await factory.SignInAsync("operator");
        // The unknown Guid comes first, so both answers must keep request order and hold an empty
        // entry for it.
        var ids = $"{Guid.NewGuid()},{eq}";

        var names = (await op.Json<ModelInfoResponse>($"{new ModelInfoData().Route}?ids={ids}")).Info;
        var info = (await op.Json<ModelEquipmentInfoResponse>($"{new ModelEquipmentInfoData().Route}?ids={ids}")).Info;

        Assert.Equal([null, "Q1"], names.Select(n => n.Name));
        // For the known id, the scheme and the status name are reached through the binding's tma.
        // The unknown id gives all nulls.
        Assert.Equal([(null, null, null), ("Q1", s, "Выключатель")], info.Select(i => (i.Name, i.TobScheme, i.TmStatusName)));
        // One id that is not a Guid fails the whole request with BadRequest.
        Assert.Equal(BadRequest, await op.StatusAsync($"{new ModelEquipmentInfoData().Route}?ids={eq},nope"));
    }

    [Fact]
    public async Task AlertsDigestHasOneRowPerImportance()
    {
        var i = Rows.Key();
        // Four rows spread over importances i, i + 1 and i + 2. The digest is expected to hold one
        // row each for i and i + 1, with the flags shown below, and no row for i + 2.
        await Rows.ExecAsync("INSERT INTO oik_alerts VALUES (@i, true, false, 5), (@i, false, true, 6), (@i + 1, false, true, 7), (@i + 2, true, true, 0)", new { i });
        var digest = (await (await factory.SignInAsync("viewer")).Json<AlertsDigestResponse>(new AlertsDigestData().Route)).Alerts.Where(a => a.Importance >= i);
        await Rows.ExecAsync("DELETE FROM oik_alerts WHERE importance >= @i", new { i });

        Assert.Equal([(i, true, false), (i + 1, false, false)], digest.Select(a => (a.Importance, a.IsActive, a.IsActiveUnacked)));
    }

    [Fact]
    public async Task UploadStoresTheFileInTheTempFolder()
    {
        var name = $"{Guid.NewGuid()}.txt";
        var op = await factory.SignInAsync("operator");

        // The part that has both a name and a file name is stored under that file name. A part
        // without a file name answers BadRequest.
        var stored = await op.PostAsync(new UploadTempFileData().Route, new MultipartFormDataContent { { new StringContent("hello"), name, name } });
        var empty = await op.PostAsync(new UploadTempFileData().Route, new MultipartFormDataContent { { new StringContent("1"), "x" } });

        Assert.Equal((NoContent, BadRequest), (stored.StatusCode, empty.StatusCode));
        // The uploaded text lands in CoreVars.TempDataFolder under the uploaded name.
        Assert.Equal("hello", await File.ReadAllTextAsync(Path.Combine(CoreVars.TempDataFolder, name)));
    }
}
