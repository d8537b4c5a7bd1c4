// Replacement of the outside TM client library: data API, events, user actions, alerts, acknowledgement, alarms and impulse archive.
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Api;

public partial class OikDataApi
{
    public Task<TmEventElix> GetCurrentEventsElix() => throw new NotImplementedException();

    public Task<(IReadOnlyCollection<TmEvent> events, TmEventElix next)> GetCurrentEvents(TmEventElix from) =>
        throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmEvent>?> GetEventsArchive(TmEventFilter filter) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmUserAction>?> GetUserActionsArchive(TmEventFilter filter) =>
        throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAlert>> GetAlerts(PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task RemoveAlert(string id) => throw new NotImplementedException();

    public Task AckStatus(TmStatus status, PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task AckAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task AckAllStatuses(PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task AckAllAnalogs(PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    /// <summary>
    /// Alarms of the analog: a Max alarm's threshold name is an expression and its activity is stored; any other
    /// threshold's name starts with its compare sign ("<" or ">") and it is active while the value lies beyond it.
    /// </summary>
    public async Task<IReadOnlyCollection<TmAlarm>> GetAnalogAlarms(TmAnalog analog) =>
        await QueryAsync<TmAlarm>("""
            SELECT al.type, al.name, al.threshold_name, al.value,
                   coalesce(CASE WHEN al.type = 0 THEN al.is_active WHEN left(al.threshold_name, 1) = '<' THEN a.value < al.value
                                 ELSE a.value > al.value END, false) AS is_active
            FROM tms_analog_alarm al LEFT JOIN tms_analog a ON a.tma = al.tma
            WHERE al.tma = @tma ORDER BY al.id
            """, new { tma = analog.TmAddr.ToTma() });

    public Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveAverage(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveInstant(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveSlices(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();
}
