/*
 * Reads the server endpoints as the viewer through GetTmAsync and compares them with known values.
 * These are the name and host, the clock measured against the database's clock, and the metrics
 * description split into its parts.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Server;
using Dapper;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class ServerTests(OikWebFactory factory)
{
    [Fact]
    public async Task ServerAnswersHostAndServerName()
    {
        var client = await factory.SignInAsync("viewer");

        var server = await client.GetTmAsync<ServerResponse>(new ServerData().Route);

        // The host is expected to be the test machine's own name.
        Assert.Equal((true, "TMS", Environment.MachineName), (server.IsOnline, server.Server, server.Host));
    }

    [Fact]
    public async Task ServerTimeIsTheStandInsClock()
    {
        var client = await factory.SignInAsync("viewer");
        await using var db = OikWebFactory.OpenDatabase();

        // Reading the database clock before and after the request brackets the server time, so it
        // must fall between the two readings.
        var before = await db.ExecuteScalarAsync<DateTime>("SELECT localtimestamp");
        var time = (await client.GetTmAsync<ServerTimeResponse>(new ServerTimeData().Route)).Time;
        var after = await db.ExecuteScalarAsync<DateTime>("SELECT localtimestamp");

        Assert.InRange(time, before, after);
    }

    [Fact]
    public async Task ServerMetricsParseTheDescription()
    {
        var client = await factory.SignInAsync("viewer");

        var metrics = await client.GetTmAsync<ServerMetricsResponse>(new ServerMetricsData().Route);

        Assert.Equal(("TMS", "Stand-in TM server, version 1.0, built 05.03.2024 14:07"), (metrics.Name, metrics.Description));
        // BuildTime is expected at midnight, so the time of day written in the description is not
        // kept.
        Assert.Equal(("Stand-in TM server", "1.0", new DateTime(2024, 3, 5)), (metrics.ServerType, metrics.ServerVersion, metrics.BuildTime));
    }
}
