/*
 * Checks that the topology routes answer from the topology service over MQTT. Known equipment ids
 * get terminal states and traces, and unknown ids get empty lists. When no reply arrives, the
 * route returns 504 with the RPC timeout message.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Shared.EndpointModels.Model;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class TopologyTests(OikWebFactory factory)
{
    /// <summary>
    /// Equipment ids that the test topology data is expected to contain.
    /// </summary>
    private static readonly Guid Q1 = new("5e000000-0000-0000-0000-000000000002"), Q2 = new("5e000000-0000-0000-0000-000000000004");

    [Fact]
    public async Task TerminalStatesAndTracesComeFromTheTopologyService()
    {
        var client = await factory.SignInAsync("viewer");
        var (terminals, trace) = (new ModelTopologyTerminalsStatusData().Route, new ModelTopologyTraceData().Route);

        var q2 = await client.Json<ModelTopologyTerminalsStatusResponse>($"{terminals}?id={Q2}");
        var unknown = await client.Json<ModelTopologyTerminalsStatusResponse>($"{terminals}?id={Guid.NewGuid()}");
        var connectivity = await client.Json<ModelTopologyTraceResponse>($"{trace}?id={Q1}&traceType=Connectivity");
        var grounding = await client.Json<ModelTopologyTraceResponse>($"{trace}?id={Q1}&traceType=Grounding");

        // States arrive as the integer values of MqttTopologyTerminalStatus, one per terminal, in
        // order.
        Assert.Equal([(int)MqttTopologyTerminalStatus.Energized, (int)MqttTopologyTerminalStatus.Deenergized], q2.Statuses);
        Assert.Empty(unknown.Statuses);
        // Only the last equipment id of each trace is checked.
        Assert.Equal([Q2, new Guid("5e000000-0000-0000-0000-000000000005")], connectivity.Traces.Select(t => t.EquipmentIds[^1]));
        Assert.Empty(grounding.Traces);
    }

    [Fact]
    public async Task ARequestNoOneAnswersEndsIn504WithTheTimeoutText()
    {
        var client = await factory.SignInAsync("viewer");
        HttpResponseMessage response;
        // Respond replaces the TopologyInfo reply with a task that never completes, so the request
        // runs into the RPC timeout. Disposing it restores normal replies, which the second
        // request checks with a 200.
        using (MqttBroker.Respond(MqttKnownTopic.TopologyInfo, _ => new TaskCompletionSource<byte[]>().Task))
            response = await client.GetAsync($"{new ModelTopologyTerminalsStatusData().Route}?id={Q2}");
        var answeredAgain = await client.StatusAsync($"{new ModelTopologyTerminalsStatusData().Route}?id={Q2}");

        Assert.Equal((GatewayTimeout, OK), (response.StatusCode, answeredAgain));
        Assert.Contains("Истекло время ожидания ответа на RPC-запрос", await response.Content.ReadAsStringAsync());
    }
}
