// Replacement of the outside TM client library: the data API interface (values, events, commands, broker).
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Tm.Interfaces;

public interface IOikDataApi
{
    // Server
    Task<(string host, string server)> GetCurrentServerName();
    Task<DateTime> GetSystemTime();

    // Alerts and alarms
    Task<IReadOnlyCollection<TmAlert>> GetAlerts(PreferApi prefer = PreferApi.Default);
    Task RemoveAlert(string id);
    Task<IReadOnlyCollection<TmAlarm>> GetAnalogAlarms(TmAnalog analog);

    // Acknowledgement
    Task AckStatus(TmStatus status, PreferApi prefer = PreferApi.Default);
    Task AckAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Default);
    Task AckAllStatuses(PreferApi prefer = PreferApi.Default);
    Task AckAllAnalogs(PreferApi prefer = PreferApi.Default);

    // Events
    Task<TmEventElix> GetCurrentEventsElix();
    Task<(IReadOnlyCollection<TmEvent> events, TmEventElix next)> GetCurrentEvents(TmEventElix from);
    Task<IReadOnlyCollection<TmEvent>?> GetEventsArchive(TmEventFilter filter);
    Task<IReadOnlyCollection<TmUserAction>?> GetUserActionsArchive(TmEventFilter filter);

    // Impulse archive
    Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveAverage(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Default);
    Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveInstant(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Default);
    Task<IReadOnlyCollection<ITmAnalogRetro>?> GetImpulseArchiveSlices(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Default);

    // Tag values and properties (fill the passed objects)
    Task UpdateStatuses(IReadOnlyList<TmStatus> statuses);
    Task UpdateAnalogs(IReadOnlyList<TmAnalog> analogs);
    Task UpdateAccums(IReadOnlyList<TmAccum> accums);
    Task UpdateStatus(TmStatus status);
    Task UpdateAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Default);
    Task UpdateStatusesPropertiesAndClassData(IReadOnlyDictionary<int, TmStatus> statuses);
    Task UpdateAnalogsPropertiesAndClassData(IReadOnlyDictionary<int, TmAnalog> analogs);
    Task UpdateAccumsPropertiesAndClassData(IReadOnlyDictionary<int, TmAccum> accums);
    Task UpdateTagPropertiesAndClassData(TmTag tag, PreferApi prefer = PreferApi.Default);
    Task UpdateStatusesFromRetro(IReadOnlyList<TmStatus> statuses, DateTime? time);
    Task UpdateAnalogsFromRetro(IReadOnlyList<TmAnalog> analogs, DateTime? time, int retroNum);
    Task UpdateAccumsFromRetro(IReadOnlyList<TmAccum> accums, DateTime? time);

    // Lookup and classes
    Task<IReadOnlyCollection<TmStatus>?> LookupStatuses(TmStatusFilter filter);
    Task<IReadOnlyCollection<TmAnalog>?> LookupAnalogs(TmAnalogFilter filter);
    Task<IReadOnlyCollection<TmStatusClass>> GetStatusesClasses();
    Task<IReadOnlyCollection<TmAnalogClass>> GetAnalogsClasses(PreferApi prefer = PreferApi.Default);
    Task<IEnumerable<TmTagWithBlockedEvents>> GetTagsWithBlockedEvents();

    // Named tag sets
    Task CreateTmTagNamedSet(string name, TmType type, IEnumerable<TmTag> tags);
    Task DeleteTmTagNamedSet(string name, TmType type);
    Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetAllValues(string name);
    Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetUpdatedValues(string name);
    Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetAllValues(string name);
    Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetUpdatedValues(string name);
    Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetAllValues(string name);
    Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetUpdatedValues(string name);

    // Telemetry tree
    Task<string> GetChannelName(int channelId);
    Task<string> GetRtuName(int channelId, int rtuId);
    Task<IReadOnlyCollection<TmChannel>> GetTmTreeChannels();
    Task<IReadOnlyCollection<TmRtu>?> GetTmTreeRtus(int channelId);
    Task<IReadOnlyCollection<TmStatus>> GetTmTreeStatuses(int channelId, int rtuId);
    Task<IReadOnlyCollection<TmAnalog>> GetTmTreeAnalogs(int channelId, int rtuId);
    Task<IReadOnlyCollection<TmAccum>> GetTmTreeAccums(int channelId, int rtuId);

    // Commands
    Task SwitchStatusManually(TmStatus status, bool alsoBlockManually);
    Task SetStatusBackdateManually(TmStatus status, int value, DateTime time);
    Task SetAnalogManually(TmAnalog analog, float value, bool alsoBlockManually);
    Task SetAnalogBackdateManually(TmAnalog analog, float value, DateTime time);
    Task SetAnalog(int ch, int rtu, int point, float value, PreferApi prefer = PreferApi.Default);
    Task SetStatus(int ch, int rtu, int point, int value);
    Task SetStatusNormalOn(TmStatus status, PreferApi prefer = PreferApi.Default);
    Task SetStatusNormalOff(TmStatus status, PreferApi prefer = PreferApi.Default);
    Task ClearStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Default);
    /// <summary>0 or 1 for the normal state, -1 when none is set.</summary>
    Task<int> GetStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Default);

    // Message broker
    Task MqttPublish(MqttKnownTopic topic, byte[] payload);
    /// <summary>Throws TaskCanceledException when no answer comes within <paramref name="timeoutSeconds"/>.</summary>
    Task<byte[]> MqttInvokeRpc(MqttKnownTopic topic, byte[] payload, int timeoutSeconds);
}
