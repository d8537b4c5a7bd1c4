/*
 * Checks the impulse archive endpoints for analog 105:4:1 against four rows stored at T. Instant
 * values return the stored rows, averages aggregate them per step, and slices take the latest
 * value at each step. Each request is made by a viewer, over minutes counted from T.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.ImpulseArchive;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

// Impulse archive of analog 105:4:1 on rows the test stores at a time of its own far ahead.
[Collection(nameof(OikCollection))]
public class ImpulseArchiveTests(OikWebFactory factory)
{
    private readonly DateTime T = new DateTime(2100, 1, 1).AddMinutes(Rows.Key());

    /// <summary>Stores 10 at T, 20 at T+10min, 40 (unreliable) at T+20min and 50 at T+50min, and signs in.</summary>
    private async Task<HttpClient> StoreAsync()
    {
        await TmRows.ExecAsync("""
            INSERT INTO tms_analog_archive VALUES (tms_tma(105, 4, 1), @T, 10, 0), (tms_tma(105, 4, 1), @T + interval '10 minutes', 20, 0),
                (tms_tma(105, 4, 1), @T + interval '20 minutes', 40, 1), (tms_tma(105, 4, 1), @T + interval '50 minutes', 50, 0);
            """, new { T }, (105, 4));
        return await factory.SignInAsync("viewer");
    }

    /// <summary>
    /// fromMin and toMin are minutes after T.
    /// </summary>
    private string Query(string route, int fromMin, int toMin, string more = "") =>
        $"{route}?analog=105:4:1&startTime={T.AddMinutes(fromMin):s}&endTime={T.AddMinutes(toMin):s}{more}";

    /// <summary>
    /// Turns each point into minutes after T, value, min, max and flags for tuple comparison.
    /// </summary>
    private (double, float, float?, float?, int)[] Points(List<Belbeno.Oik.Web.Shared.EndpointModels.SharedRetroDto> retro) =>
        retro.Select(r => ((r.Time - T).TotalMinutes, r.Value, r.MinValue, r.MaxValue, r.Flags)).ToArray();

    [Fact]
    public async Task InstantValuesAreTheStoredRowsOfTheRange()
    {
        var viewer = await StoreAsync();
        var route = new ImpulseArchiveInstantData().Route;

        // The range 5 to 50 takes the rows at 10, 20 and 50: here the end is included, and the row
        // at 0 is not.
        var instant = await viewer.Json<ImpulseArchiveInstantResponse>(Query(route, 5, 50));
        // An address with 0 in its middle part and a reversed range are both refused.
        var (badAddr, reversed) = (await viewer.StatusAsync(Query(route, 0, 50).Replace("105:4:1", "105:0:1")), await viewer.StatusAsync(Query(route, 50, 0)));

        Assert.Equal([(10, 20f, null, null, 0), (20, 40f, null, null, 1), (50, 50f, null, null, 0)], Points(instant.Retro));
        Assert.Equal((BadRequest, BadRequest), (badAddr, reversed));
    }

    [Fact]
    public async Task AveragesGiveMeanMinAndMaxPerStep()
    {
        var viewer = await StoreAsync();
        var route = new ImpulseArchiveAverageData().Route;

        // With 1800-second steps, the first half hour holds 10, 20 and 40: mean 70/3, about 23.33,
        // min 10, max 40, and flags 1 from the unreliable row. The second half hour holds only 50.
        var halfHours = await viewer.Json<ImpulseArchiveAverageResponse>(Query(route, 0, 60, "&step=1800"));
        var noStep = await viewer.Json<ImpulseArchiveAverageResponse>(Query(route, 0, 50, "&step=0")); // the end is left out
        var tooLong = await viewer.StatusAsync(Query(route, 0, 60, "&step=64801"));

        Assert.Equal([(0, 70f / 3, 10f, 40f, 1), (30, 50f, 50f, 50f, 0)], Points(halfHours.Retro));
        Assert.Equal([(0, 10f, 10f, 10f, 0), (10, 20f, 20f, 20f, 0), (20, 40f, 40f, 40f, 1)], Points(noStep.Retro));
        Assert.Equal(BadRequest, tooLong);
    }

    [Fact]
    public async Task SlicesTakeTheLatestValueNotAfterEachStep()
    {
        var viewer = await StoreAsync();
        var route = new ImpulseArchiveSlicesData().Route;

        // 1200-second steps from -10 give slices at -10, 10, 30 and 50. At 30, the latest row not
        // after it is 40 at minute 20, carrying its flag 1.
        var slices = await viewer.Json<ImpulseArchiveSlicesResponse>(Query(route, -10, 50, "&step=1200"));
        // Without a step, the slices fall on the stored row times.
        var noStep = await viewer.Json<ImpulseArchiveSlicesResponse>(Query(route, 5, 50));

        // Before the first row there is no value: 0 and invalid.
        Assert.Equal([(-10, 0f, null, null, 2), (10, 20f, null, null, 0), (30, 40f, null, null, 1), (50, 50f, null, null, 0)], Points(slices.Retro));
        Assert.Equal([10d, 20, 50], noStep.Retro.Select(r => (r.Time - T).TotalMinutes));
    }
}
