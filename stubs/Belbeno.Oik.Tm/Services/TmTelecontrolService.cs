// Replacement of the outside TM client library: telecontrol and teleregulation of one user connection.
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Services;

public class TmTelecontrolService
{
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

    internal IOikDataApi Api => _api;

    public TmTelecontrolValidationResult Validate(TmStatus status) => throw new NotImplementedException();

    public TmTeleregulateValidationResult Validate(TmAnalog analog) => throw new NotImplementedException();

    public Task<(bool canExecute, List<TmScriptCondition>? conditions)> CheckScriptExplicitly(TmStatus status, int command) =>
        throw new NotImplementedException();

    public Task<(bool isMet, List<TmScriptCondition>? conditions)> CheckScript(TmAnalog analog) =>
        throw new NotImplementedException();

    public Task<TmTelecontrolResult> ExecuteExplicitly(TmStatus status, int command, bool overrideControlScript) =>
        throw new NotImplementedException();

    public Task<TmTelecontrolResult> TeleregulateByStepUp(TmAnalog analog, bool overrideControlScript) =>
        throw new NotImplementedException();

    public Task<TmTelecontrolResult> TeleregulateByStepDown(TmAnalog analog, bool overrideControlScript) =>
        throw new NotImplementedException();

    public Task<TmTelecontrolResult> TeleregulateByCode(TmAnalog analog, int code, bool overrideControlScript) =>
        throw new NotImplementedException();

    public Task<TmTelecontrolResult> TeleregulateByValue(TmAnalog analog, float value, bool overrideControlScript) =>
        throw new NotImplementedException();

    public Task InputTelecontrolPassword(string password) => throw new NotImplementedException();
}
