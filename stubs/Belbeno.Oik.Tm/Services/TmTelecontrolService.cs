// Replacement of the outside TM client library: telecontrol and teleregulation of one user connection.
using System.Runtime.CompilerServices;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Dapper;

namespace Belbeno.Oik.Tm.Services;

/// <summary>
/// Checks and runs commands on the stand-in's tables: tms_status / tms_analog (has telecontrol or teleregulation,
/// flags), tms_control (password, step) and tms_control_condition (control-script conditions).
/// </summary>
public class TmTelecontrolService
{
    // Connections that gave the right telecontrol password; an entry goes with its connection.
    private static readonly ConditionalWeakTable<ICommonInfrastructure, object> PasswordGiven = new();

    // What a teleregulation step adds.
    private const string Step = "coalesce((SELECT step FROM tms_control WHERE type = 2 AND tma = @tma), 1)";

    private readonly ICommonInfrastructure _infr;
    private readonly IOikDataApi _api;

    public TmTelecontrolService(ICommonInfrastructure infr, IOikDataApi api)
    {
        _infr = infr;
        _api = api;
    }

    /// <summary>The connection's infrastructure, where its user and telecontrol state live.</summary>
    internal CommonInfrastructure Infrastructure => _infr as CommonInfrastructure
        ?? throw new InvalidOperationException("TmTelecontrolService needs a CommonInfrastructure.");

    internal OikDataApi Api => _api as OikDataApi ?? throw new InvalidOperationException("TmTelecontrolService needs an OikDataApi.");

    public TmTelecontrolValidationResult Validate(TmStatus status) =>
        ReadFlags("SELECT flags FROM tms_status WHERE tma = @tma AND has_telecontrol", status) switch
        {
            null => TmTelecontrolValidationResult.HasNoTelecontrol,
            _ when !HasAccess => TmTelecontrolValidationResult.UserHasNoAccess,
            var flags when flags.Value.HasFlag(TmFlags.Unreliable) => TmTelecontrolValidationResult.IsUnreliable,
            _ => TmTelecontrolValidationResult.Ok,
        };

    public TmTeleregulateValidationResult Validate(TmAnalog analog) =>
        ReadFlags("SELECT flags FROM tms_analog WHERE tma = @tma AND has_teleregulation", analog) switch
        {
            null => TmTeleregulateValidationResult.HasNoTeleregulation,
            _ when !HasAccess => TmTeleregulateValidationResult.Forbidden,
            var flags when flags.Value.HasFlag(TmFlags.Unreliable) => TmTeleregulateValidationResult.Unreliable,
            _ => TmTeleregulateValidationResult.Ok,
        };

    /// <summary>Whether each condition of the status's command (0 off, 1 on) is met, with the conditions.</summary>
    public async Task<(bool canExecute, List<TmScriptCondition>? conditions)> CheckScriptExplicitly(TmStatus status, int command) =>
        await CheckConditions(TmType.Status, status, command);

    /// <summary>Whether each condition of the analog's regulation is met, with the conditions.</summary>
    public async Task<(bool isMet, List<TmScriptCondition>? conditions)> CheckScript(TmAnalog analog) =>
        await CheckConditions(TmType.Analog, analog, null);

    /// <summary>Switches the status to the command's state (0 off, 1 on).</summary>
    public async Task<TmTelecontrolResult> ExecuteExplicitly(TmStatus status, int command, bool overrideControlScript)
    {
        if (command is not (0 or 1) || Validate(status) != TmTelecontrolValidationResult.Ok)
            return TmTelecontrolResult.Failure;
        if (!overrideControlScript && !(await CheckScriptExplicitly(status, command)).canExecute)
            return TmTelecontrolResult.ScriptConditionsNotMet;
        if (await NeedsPassword(TmType.Status, status))
            return TmTelecontrolResult.PasswordRequired;
        return await Done(Api.WriteTagAsync(TmType.Status, status.TmAddr.ToTma(), "@value", command));
    }

    public Task<TmTelecontrolResult> TeleregulateByStepUp(TmAnalog analog, bool overrideControlScript) =>
        Regulate(analog, $"value + {Step}", 0f, overrideControlScript);

    public Task<TmTelecontrolResult> TeleregulateByStepDown(TmAnalog analog, bool overrideControlScript) =>
        Regulate(analog, $"value - {Step}", 0f, overrideControlScript);

    /// <summary>The stand-in keeps no scale, so an analog's code is its value.</summary>
    public Task<TmTelecontrolResult> TeleregulateByCode(TmAnalog analog, int code, bool overrideControlScript) =>
        Regulate(analog, "@value", (float)code, overrideControlScript);

    public Task<TmTelecontrolResult> TeleregulateByValue(TmAnalog analog, float value, bool overrideControlScript) =>
        Regulate(analog, "@value", value, overrideControlScript);

    /// <summary>The right password (tms.json's telecontrolPassword) lets this connection run password-protected commands; a wrong one stops that.</summary>
    public Task InputTelecontrolPassword(string password)
    {
        if (password == TmsConfig.Current.TelecontrolPassword)
            PasswordGiven.AddOrUpdate(_infr, true);
        else
            PasswordGiven.Remove(_infr);
        return Task.CompletedTask;
    }

    private bool HasAccess => Infrastructure.TmUserInfo?.HasAccess(TmUserPermissions.TcAccess) == true;

    /// <summary>The tag's flags from the query, null when it selects no row.</summary>
    private TmFlags? ReadFlags(string query, TmTag tag)
    {
        using var sql = _infr.CreateOikSqlConnection();
        sql.DbConnection.Open();
        return (TmFlags?)sql.DbConnection.QueryFirstOrDefault<int?>(query, new { tma = tag.TmAddr.ToTma() });
    }

    private async Task<(bool, List<TmScriptCondition>?)> CheckConditions(TmType type, TmTag tag, int? command)
    {
        await using var sql = await Api.OpenSqlAsync();
        var conditions = (await sql.DbConnection.QueryAsync<TmScriptCondition>("""
            SELECT c.text, coalesce(CASE c.op WHEN '=' THEN v.value = c.value WHEN '<>' THEN v.value <> c.value
                WHEN '<' THEN v.value < c.value WHEN '<=' THEN v.value <= c.value
                WHEN '>' THEN v.value > c.value WHEN '>=' THEN v.value >= c.value END, false) AS is_condition_met
            FROM tms_control_condition c
            LEFT JOIN (SELECT 1 AS type, tma, status::real AS value FROM tms_status UNION ALL SELECT 2, tma, value FROM tms_analog) v
                ON v.type = c.cond_type AND v.tma = c.cond_tma
            WHERE c.type = @type AND c.tma = @tma AND (c.command IS NULL OR c.command = @command)
            ORDER BY c.id
            """, new { type = (int)type, tma = tag.TmAddr.ToTma(), command })).AsList();
        return (conditions.All(c => c.IsConditionMet), conditions);
    }

    /// <summary>Whether the tag needs the password and this connection has not given it.</summary>
    private async Task<bool> NeedsPassword(TmType type, TmTag tag)
    {
        if (PasswordGiven.TryGetValue(_infr, out _))
            return false;
        await using var sql = await Api.OpenSqlAsync();
        return await sql.DbConnection.ExecuteScalarAsync<bool>(
            "SELECT EXISTS (SELECT FROM tms_control WHERE type = @type AND tma = @tma AND needs_password)",
            new { type = (int)type, tma = tag.TmAddr.ToTma() });
    }

    private async Task<TmTelecontrolResult> Regulate(TmAnalog analog, string valueSql, float value, bool overrideControlScript)
    {
        if (Validate(analog) != TmTeleregulateValidationResult.Ok)
            return TmTelecontrolResult.Failure;
        if (!overrideControlScript && !(await CheckScript(analog)).isMet)
            return TmTelecontrolResult.ScriptConditionsNotMet;
        if (await NeedsPassword(TmType.Analog, analog))
            return TmTelecontrolResult.RequiredPasswordIsNotFoundOrIncorrect;
        return await Done(Api.WriteTagAsync(TmType.Analog, analog.TmAddr.ToTma(), valueSql, value));
    }

    private static async Task<TmTelecontrolResult> Done(Task<int> write) =>
        await write > 0 ? TmTelecontrolResult.Success : TmTelecontrolResult.Failure;
}
