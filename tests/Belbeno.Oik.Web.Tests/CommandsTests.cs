/*
 * Integration tests for the telemetry command routes. Each test seeds tags on its own RTU of
 * channel 236 through InsertTagsAsync, sends commands with CommandCalls.Send as operator or
 * viewer, and reads the result back from the values route, the retro route, the broker topics or
 * tms_status. Distinct RTUs (1 to 4, and 5 for the rights test) keep the tests from seeing each
 * other's tag changes. Send returns the status code together with the body text, so validation
 * messages can be checked as well as codes.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;
using Dapper;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class CommandsTests(OikWebFactory factory)
{
    /// <summary>
    /// Change times and backdate times in the assertions are measured against this value.
    /// </summary>
    private static readonly DateTime Old = new(2024, 3, 5, 10, 0, 0);

    /// <summary>Statuses 236:rtu:1 (off) and 236:rtu:2 (on, blocked manually), analog 236:rtu:1 (10 кВ), all changed at Old.</summary>
    private static Task InsertTagsAsync(int rtu) => TmRows.ExecAsync("""
        INSERT INTO tms_status (tma, name, class_id, status, flags, change_time) VALUES
            (tms_tma(236, @rtu, 1), 'Q1', 1, 0, 0, @Old), (tms_tma(236, @rtu, 2), 'Q2', 1, 1, 16, @Old);
        INSERT INTO tms_analog (tma, name, value, unit, change_time) VALUES (tms_tma(236, @rtu, 1), 'U', 10, 'кВ', @Old);
        """, new { rtu, Old }, (236, rtu));

    /// <summary>
    /// Asks for the seeded statuses 1 and 2 and analog 1 of the RTU; the tests index the answer's
    /// lists by position in this order.
    /// </summary>
    private static Task<TmValuesResponse> ValuesAsync(HttpClient client, int rtu) =>
        client.Json<TmValuesResponse>($"{new TmValuesData().Route}?statuses=236:{rtu}:1,236:{rtu}:2&analogs=236:{rtu}:1");

    /// <summary>
    /// Status 236:1:1 goes from 0 to 1, while 236:1:2 already holds 1, so the second write keeps
    /// its value, its flags 16 and its change time Old. The analog goes from 10 to 12.5 and ends
    /// with flags 0.
    /// </summary>
    [Fact]
    public async Task SetStatusesAndAnalogsWriteTheValuesAReadShows()
    {
        await InsertTagsAsync(1);
        var op = await factory.SignInAsync("operator");

        var statuses = await op.Send(new SetStatusesData().Route, new SetStatusesRequest { Statuses = ["236:1:1", "236:1:2"], Values = [1, 1] });
        var analogs = await op.Send(new SetAnalogsData().Route, new SetAnalogsRequest { Analogs = ["236:1:1"], Values = [12.5f] });
        var values = await ValuesAsync(op, 1);

        Assert.Equal((NoContent, NoContent), (statuses.Status, analogs.Status));
        // The change time moves only where the value changed.
        Assert.Equal([(1, 0, true), (1, 16, false)], values.Statuses.Select(s => (s.Status, s.Flags, s.ChangeTime > Old)));
        Assert.Equal((12.5f, 0, true), (values.Analogs[0].Value, values.Analogs[0].Flags, values.Analogs[0].ChangeTime > Old));
    }

    /// <summary>
    /// No tags are seeded, because every request here is expected to be refused as malformed. Two
    /// requests have address and value counts that differ in either direction, and one has a status
    /// value of 2.
    /// </summary>
    [Fact]
    public async Task ValueListsMustPairUpAndStatusValuesBeZeroOrOne()
    {
        var op = await factory.SignInAsync("operator");

        var statuses = await op.Send(new SetStatusesData().Route, new SetStatusesRequest { Statuses = ["236:1:1", "236:1:2"], Values = [1] });
        var analogs = await op.Send(new SetAnalogsData().Route, new SetAnalogsRequest { Analogs = ["236:1:1"], Values = [1, 2] });
        var two = await op.Send(new SetStatusesData().Route, new SetStatusesRequest { Statuses = ["236:1:1"], Values = [2] });

        Assert.Equal((BadRequest, BadRequest, BadRequest), (statuses.Status, analogs.Status, two.Status));
        Assert.All([statuses.Text, analogs.Text], t => Assert.Contains("Число адресов не совпадает с числом значений", t));
        Assert.Contains("Значение сигнала должно быть 0 или 1", two.Text);
    }

    /// <summary>
    /// Flags add up as 32 for a manual set and 16 for a manual block, so 48 means both. The analog
    /// and status 236:2:1, set with AlsoBlockManually, end at 48 (status 0 switched to 1). Status
    /// 236:2:2 starts blocked (16) and is switched from 1 to 0 without the option, so it ends at 32
    /// with its block cleared.
    /// </summary>
    [Fact]
    public async Task ManualSetsMarkTheTagSetManuallyAndBlockedOnlyWhenAsked()
    {
        await InsertTagsAsync(2);
        var op = await factory.SignInAsync("operator");

        await op.Send(new SetAnalogManuallyData().Route, new SetAnalogManuallyRequest { Analog = "236:2:1", Value = 7.25f, AlsoBlockManually = true });
        await op.Send(new SwitchStatusManuallyData().Route, new SwitchStatusManuallyRequest { Status = "236:2:1", AlsoBlockManually = true });
        await op.Send(new SwitchStatusManuallyData().Route, new SwitchStatusManuallyRequest { Status = "236:2:2" });
        var values = await ValuesAsync(op, 2);

        Assert.Equal([(1, 48), (0, 32)], values.Statuses.Select(s => (s.Status, s.Flags)));
        Assert.Equal((7.25f, 48), (values.Analogs[0].Value, values.Analogs[0].Flags));
    }

    /// <summary>
    /// The status backdate is one hour before Old, older than the tag's current change, so it goes
    /// only to the archive. The current status stays 0 at Old, while the retro read at 09:30,
    /// between the backdate and Old, shows 1 with flags 32. The analog backdate is one hour after
    /// Old, so it is newer and becomes the current value with that change time.
    /// </summary>
    [Fact]
    public async Task BackdatesGoToTheArchiveAndANewerOneBecomesCurrentEachPublished()
    {
        await InsertTagsAsync(3);
        var messages = new List<MqttTmTagSetBackdate>();
        void Add(byte[] p) => messages.Add(JsonSerializer.Deserialize<MqttTmTagSetBackdate>(p)!);
        // Both backdate topics feed one list; the assertion expects the status message before the
        // analog one.
        using var statusTopic = MqttBroker.Subscribe(MqttKnownTopic.TagSetBackdate, Add);
        using var analogTopic = MqttBroker.Subscribe(MqttKnownTopic.TmTagSetManuallyBackdate, Add);
        var op = await factory.SignInAsync("operator");

        var older = await op.Send(new SetStatusBackdateManuallyData().Route,
            new SetStatusBackdateManuallyRequest { Status = "236:3:1", Value = 1, Time = Old.AddHours(-1) });
        var newer = await op.Send(new SetAnalogBackdateManuallyData().Route,
            new SetAnalogBackdateManuallyRequest { Analog = "236:3:1", Value = 11.5f, Time = Old.AddHours(1) });
        var current = await ValuesAsync(op, 3);
        var retro = await op.Json<TmValuesFromRetroResponse>($"{new TmValuesFromRetroData().Route}?statuses=236:3:1&time=2024-03-05T09:30:00");

        Assert.Equal((NoContent, NoContent), (older.Status, newer.Status));
        Assert.Equal((0, Old), (current.Statuses[0].Status, current.Statuses[0].ChangeTime));
        Assert.Equal((11.5f, 32, Old.AddHours(1)), (current.Analogs[0].Value, current.Analogs[0].Flags, current.Analogs[0].ChangeTime));
        Assert.Equal((1, 32), (retro.Statuses[0].Status, retro.Statuses[0].Flags));
        // Only messages timed on Old's day are kept, which drops backdate messages carrying other
        // times. The analog's display value carries its unit.
        Assert.Equal([("Q1", "Включен"), ("U", "11.5 кВ")], messages.Where(m => m.Time.Date == Old.Date).Select(m => (m.TagName, m.ValueToDisplay)));
    }

    /// <summary>
    /// TurnOn, TurnOff and Clear store 1, 0 and -1 in normal_status, the same values
    /// GetStatusNormal gives for on, off and none.
    /// </summary>
    [Fact]
    public async Task NormalStatusIsSetClearedAndReadBackElse409()
    {
        await InsertTagsAsync(4);
        var op = await factory.SignInAsync("operator");
        await using var db = OikWebFactory.OpenDatabase();
        // Each call reads normal_status of 236:4:1 whatever address was sent, so for 236:4:9 only
        // the status code is compared.
        async Task<(HttpStatusCode, int)> Set(string status, TmCommandNormalStatus normal) =>
            ((await op.Send(new SetNormalStatusData().Route, new SetNormalStatusRequest { Status = status, NormalStatus = normal })).Status,
                await db.QuerySingleAsync<int>("SELECT normal_status FROM tms_status WHERE tma = tms_tma(236, 4, 1)"));

        Assert.Equal((NoContent, 1), await Set("236:4:1", TmCommandNormalStatus.TurnOn));
        Assert.Equal((NoContent, 0), await Set("236:4:1", TmCommandNormalStatus.TurnOff));
        Assert.Equal((NoContent, -1), await Set("236:4:1", TmCommandNormalStatus.Clear));
        // The server has no such status, so the read-back gives none.
        Assert.Equal(Conflict, (await Set("236:4:9", TmCommandNormalStatus.TurnOn)).Item1);
    }

    /// <summary>
    /// A viewer must get 403 on all ten command routes; address A is never seeded.
    /// </summary>
    [Fact]
    public async Task EveryCommandIsForbiddenWithoutItsRight()
    {
        const string A = "236:5:1";
        var viewer = await factory.SignInAsync("viewer");
        (string, object)[] commands =
        [
            (new SetStatusesData().Route, new SetStatusesRequest { Statuses = [A], Values = [1] }),
            (new SetAnalogsData().Route, new SetAnalogsRequest { Analogs = [A], Values = [1] }),
            (new SetAnalogManuallyData().Route, new SetAnalogManuallyRequest { Analog = A, Value = 1 }),
            (new SwitchStatusManuallyData().Route, new SwitchStatusManuallyRequest { Status = A }),
            (new SetStatusBackdateManuallyData().Route, new SetStatusBackdateManuallyRequest { Status = A, Value = 1, Time = Old }),
            (new SetAnalogBackdateManuallyData().Route, new SetAnalogBackdateManuallyRequest { Analog = A, Value = 1, Time = Old }),
            (new SetNormalStatusData().Route, new SetNormalStatusRequest { Status = A, NormalStatus = TmCommandNormalStatus.TurnOn }),
            (new TelecontrolData().Route, new TelecontrolRequest { Status = A, Command = TmTelecontrolCommand.TurnOn }),
            (new TeleregulateData().Route, new TeleregulateRequest { Analog = A, Command = TmRegulateCommand.StepUp }),
            (new InputTelecontrolPasswordData().Route, new InputTelecontrolPasswordRequest { Password = "1234" }),
        ];

        var answers = new List<HttpStatusCode>();
        // Answers are collected first so that Assert.All reports every route that failed, not just
        // the first.
        foreach (var (route, body) in commands)
            answers.Add((await viewer.Send(route, body)).Status);

        Assert.All(answers, a => Assert.Equal(Forbidden, a));
    }
}

/// <summary>
/// Send reads the body as text whatever the status, so a 400 answer's message can be checked.
/// Nothing throws on an error code.
/// </summary>
internal static class CommandCalls
{
    /// <summary>Posts the request as JSON: the answer's status and text.</summary>
    public static async Task<(HttpStatusCode Status, string Text)> Send(this HttpClient client, string route, object request)
    {
        var response = await client.PostAsJsonAsync(route, request);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }
}
