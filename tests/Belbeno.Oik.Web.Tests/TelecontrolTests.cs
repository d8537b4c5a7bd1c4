/*
 * Drives telecontrol and teleregulation commands against tags written by InsertTagsAsync. Each
 * test uses its own RTU number under channel 237. Send returns a command's status and body text,
 * and ReadAsync reads Q1 and РПН back to show whether the command took effect. A separate factory
 * stands for a host without AllowTelecontrol, and RunProgramAsync for anonymous mode.
 */
using System.Net;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class TelecontrolTests(OikWebFactory factory)
{
    /// <summary>
    /// Status Q1 237:rtu:1 turns on while QS1 is on (met) and РПН above 50 (not); Q3 is unreliable. Analog РПН 237:rtu:1
    /// (step 2.5) regulates while U is below 50 (met). Q1 and РПН need the password when asked.
    /// </summary>
    private static Task InsertTagsAsync(int rtu, bool password = false) => TmRows.ExecAsync("""
        DELETE FROM tms_control WHERE tma >> 16 = tms_tma(237, @rtu, 0) >> 16;
        DELETE FROM tms_control_condition WHERE tma >> 16 = tms_tma(237, @rtu, 0) >> 16;
        INSERT INTO tms_status (tma, name, status, flags, has_telecontrol) VALUES
            (tms_tma(237, @rtu, 1), 'Q1', 0, 0, true), (tms_tma(237, @rtu, 2), 'QS1', 1, 0, false), (tms_tma(237, @rtu, 3), 'Q3', 0, 1, true);
        INSERT INTO tms_analog (tma, name, value, has_teleregulation) VALUES (tms_tma(237, @rtu, 1), 'РПН', 40, true), (tms_tma(237, @rtu, 2), 'U', 40, false);
        INSERT INTO tms_control VALUES (1, tms_tma(237, @rtu, 1), @password, 1), (2, tms_tma(237, @rtu, 1), @password, 2.5);
        INSERT INTO tms_control_condition (type, tma, command, cond_type, cond_tma, op, value, text) VALUES
            (1, tms_tma(237, @rtu, 1), 1, 1, tms_tma(237, @rtu, 2), '=', 1, 'QS1 включен'),
            (1, tms_tma(237, @rtu, 1), 1, 2, tms_tma(237, @rtu, 1), '>', 50, 'РПН выше 50'),
            (1, tms_tma(237, @rtu, 1), 0, 1, tms_tma(237, @rtu, 9), '=', 0, 'Нет такого сигнала'),
            (2, tms_tma(237, @rtu, 1), NULL, 2, tms_tma(237, @rtu, 2), '<', 50, 'U ниже 50');
        """, new { rtu, password }, (237, rtu));

    /// <summary>
    /// The override defaults to true, so unmet conditions do not block most commands. point picks
    /// the status within the RTU.
    /// </summary>
    private static TelecontrolRequest TurnOn(int rtu, bool overrideScript = true, int point = 1) =>
        new() { Status = $"237:{rtu}:{point}", Command = TmTelecontrolCommand.TurnOn, OverrideControlScript = overrideScript };

    /// <summary>
    /// Code and value stay null unless the command needs them.
    /// </summary>
    private static TeleregulateRequest Regulate(int rtu, TmRegulateCommand command, int? code = null, float? value = null) =>
        new() { Analog = $"237:{rtu}:1", Command = command, Code = code, Value = value };

    /// <summary>
    /// One request reads status 1 and analog 1 of the RTU, which are Q1 and РПН.
    /// </summary>
    private static async Task<(int Status, float Value)> ReadAsync(HttpClient client, int rtu)
    {
        var values = await client.Json<TmValuesResponse>($"{new TmValuesData().Route}?statuses=237:{rtu}:1&analogs=237:{rtu}:1");
        return (values.Statuses[0].Status, values.Analogs[0].Value);
    }

    [Fact]
    public async Task ControlScriptListsTheCommandsConditionsAndTelecontrolSwitchesOnlyWithTheOverride()
    {
        await InsertTagsAsync(1);
        var op = await factory.SignInAsync("operator");
        var route = new TmControlScriptData().Route;

        // TurnOn lists the QS1 and РПН conditions. TurnOff lists only the condition on point 9,
        // which is unmet because that tag was never written.
        var on = await op.Json<TmControlScriptResponse>($"{route}?status=237:1:1&command=TurnOn");
        var off = await op.Json<TmControlScriptResponse>($"{route}?status=237:1:1&command=TurnOff");
        // Without the override, the unmet РПН condition refuses with 409. With the override the
        // command runs and Q1 becomes 1.
        var withoutOverride = await op.Send(new TelecontrolData().Route, TurnOn(1, false));
        var withOverride = await op.Send(new TelecontrolData().Route, TurnOn(1));

        Assert.Equal((false, false), (on.IsScriptMet, off.IsScriptMet));
        Assert.Equal([(true, "QS1 включен"), (false, "РПН выше 50")], on.Conditions.Select(c => (c.IsConditionMet, c.Text)));
        Assert.Equal([(false, "Нет такого сигнала")], off.Conditions.Select(c => (c.IsConditionMet, c.Text)));
        Assert.Equal((Conflict, NoContent), (withoutOverride.Status, withOverride.Status));
        Assert.Contains("Телеуправление не выполнено: Не выполнены условия скрипта управления", withoutOverride.Text);
        // Q1 now reads 1, and РПН is unchanged at 40.
        Assert.Equal((1, 40f), await ReadAsync(op, 1));
    }

    [Fact]
    public async Task TeleregulationStepsByTheTagsStepGoesToACodeAndToAValue()
    {
        await InsertTagsAsync(2);
        var op = await factory.SignInAsync("operator");
        var route = new TeleregulateData().Route;

        async Task<float> After(TmRegulateCommand command, int? code = null, float? value = null)
        {
            await op.Send(route, Regulate(2, command, code, value));
            return (await ReadAsync(op, 2)).Value;
        }

        var script = await op.Json<TmRegulateScriptResponse>($"{new TmRegulateScriptData().Route}?analog=237:2:1");
        // Starting at 40 with step 2.5: up gives 42.5, up gives 45, down gives 42.5, code 7 sets
        // 7, and ToValue sets 33.5.
        float[] values = [await After(TmRegulateCommand.StepUp), await After(TmRegulateCommand.StepUp), await After(TmRegulateCommand.StepDown),
            await After(TmRegulateCommand.ToCode, code: 7), await After(TmRegulateCommand.ToValue, value: 33.5f)];
        // ToCode without a code answers BadRequest.
        var noCode = await op.Send(route, Regulate(2, TmRegulateCommand.ToCode));

        // U is 40, below 50, so the regulation script is met.
        Assert.True(script.IsScriptMet);
        Assert.Equal([(true, "U ниже 50")], script.Conditions.Select(c => (c.IsConditionMet, c.Text)));
        Assert.Equal([42.5f, 45f, 42.5f, 7f, 33.5f], values);
        Assert.Equal(BadRequest, noCode.Status);
    }

    [Fact]
    public async Task CommandsAreRefusedForTagsWithoutControlAndUnreliableOnes()
    {
        await InsertTagsAsync(3);
        var op = await factory.SignInAsync("operator");

        // Point 2 has no telecontrol, point 3 carries flags 1, and analog 2 has no teleregulation.
        // Each refuses with 409 and its own text.
        var noTelecontrol = await op.Send(new TelecontrolData().Route, TurnOn(3, point: 2));
        var unreliable = await op.Send(new TelecontrolData().Route, TurnOn(3, point: 3));
        var noRegulation = await op.Send(new TeleregulateData().Route, new TeleregulateRequest { Analog = "237:3:2", OverrideControlScript = true });

        Assert.Equal((Conflict, Conflict, Conflict), (noTelecontrol.Status, unreliable.Status, noRegulation.Status));
        Assert.Contains("У сигнала нет телеуправления", noTelecontrol.Text);
        Assert.Contains("Значение сигнала недостоверно", unreliable.Text);
        Assert.Contains("У измерения нет телерегулирования", noRegulation.Text);
    }

    [Fact]
    public async Task WithoutTheOverrideRightUnmetConditionsRefuseWithTheirList()
    {
        await InsertTagsAsync(4);
        // Raising U to 60 makes the only regulation condition fail.
        await TmRows.ExecAsync("UPDATE tms_analog SET value = 60 WHERE tma = tms_tma(237, 4, 2)");
        await using var noTelecontrol = new OikWebFactory { Settings = [("Security:AllowTelecontrol", "false")] };
        // Without AllowTelecontrol neither may telecontrol; admin still teleregulates by Teleregulation, which does not override conditions.
        var admin = await noTelecontrol.SignInAsync("admin");
        var op = await noTelecontrol.SignInAsync("operator");

        var telecontrol = await admin.Send(new TelecontrolData().Route, TurnOn(4));
        var teleregulate = await admin.Send(new TeleregulateData().Route, Regulate(4, TmRegulateCommand.StepUp));
        var forbidden = await op.Send(new TelecontrolData().Route, TurnOn(4));
        await TmRows.ExecAsync("UPDATE tms_analog SET value = 40 WHERE tma = tms_tma(237, 4, 2)");
        var met = await admin.Send(new TeleregulateData().Route, Regulate(4, TmRegulateCommand.StepUp));

        // admin is Forbidden to telecontrol and gets Conflict on regulation, and op is Forbidden.
        // Once U is back at 40, admin's step passes.
        Assert.Equal((Forbidden, Conflict, Forbidden, NoContent), (telecontrol.Status, teleregulate.Status, forbidden.Status, met.Status));
        // The verbatim string matches a backslash followed by n in the raw body, between the
        // heading and the failed condition.
        Assert.Contains(@"Телерегулирование запрещено условиями:\n✘ U ниже 50", teleregulate.Text);
        // Q1 stays 0, and РПН rose one step to 42.5 from the one regulation allowed.
        Assert.Equal((0, 42.5f), await ReadAsync(admin, 4));
    }

    [Fact]
    public async Task PasswordIsAskedUntilTheConnectionGaveIt()
    {
        await InsertTagsAsync(5, password: true);
        var op = await factory.SignInAsync("operator");
        // A second sign-in as the same user opens a separate connection.
        var other = await factory.SignInAsync("operator");
        async Task<(HttpStatusCode, HttpStatusCode)> Command(HttpClient client) =>
            ((await client.Send(new TelecontrolData().Route, TurnOn(5))).Status,
                (await client.Send(new TeleregulateData().Route, Regulate(5, TmRegulateCommand.StepUp))).Status);

        var asked = await Command(op);
        // A wrong password leaves both commands asking for one. The right password lets both pass,
        // but only on this connection.
        await op.Send(new InputTelecontrolPasswordData().Route, new InputTelecontrolPasswordRequest { Password = "4321" });
        var wrong = await Command(op);
        await op.Send(new InputTelecontrolPasswordData().Route, new InputTelecontrolPasswordRequest { Password = "1234" });
        var done = await Command(op);
        var otherConnection = await Command(other);

        Assert.Equal([(PreconditionRequired, PreconditionRequired), (PreconditionRequired, PreconditionRequired), (NoContent, NoContent),
            (PreconditionRequired, PreconditionRequired)], [asked, wrong, done, otherConnection]);
        // The single successful pair turned Q1 on and stepped РПН once to 42.5.
        Assert.Equal((1, 42.5f), await ReadAsync(op, 5));
    }

    [Fact]
    public Task AnonymousUsersMayNotCommand() =>
        OikWebFactory.RunProgramAsync(["--Security:AllowAnonymous=true"], async client =>
            Assert.Equal(Forbidden, (await client.Send(new TelecontrolData().Route, TurnOn(6))).Status));
}
