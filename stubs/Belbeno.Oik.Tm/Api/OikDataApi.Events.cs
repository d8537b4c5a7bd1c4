// Replacement of the outside TM client library: data API, events, user actions, alerts, alarms and impulse archive.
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

    public Task<IReadOnlyCollection<TmAlarm>> GetAnalogAlarms(TmAnalog analog) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveAverage(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveInstant(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveSlices(TmAnalog analog, TmAnalogRetroFilter filter,
        PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();
}
