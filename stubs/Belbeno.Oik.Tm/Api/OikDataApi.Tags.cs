// Replacement of the outside TM client library: data API, tag values, properties, lookups, classes and tree.
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Api;

public partial class OikDataApi
{
    public Task UpdateStatuses(IReadOnlyList<TmStatus> statuses) => throw new NotImplementedException();

    public Task UpdateAnalogs(IReadOnlyList<TmAnalog> analogs) => throw new NotImplementedException();

    public Task UpdateAccums(IReadOnlyList<TmAccum> accums) => throw new NotImplementedException();

    public Task UpdateStatus(TmStatus status) => throw new NotImplementedException();

    public Task UpdateAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task UpdateStatusesPropertiesAndClassData(IReadOnlyDictionary<int, TmStatus> statuses) =>
        throw new NotImplementedException();

    public Task UpdateAnalogsPropertiesAndClassData(IReadOnlyDictionary<int, TmAnalog> analogs) =>
        throw new NotImplementedException();

    public Task UpdateAccumsPropertiesAndClassData(IReadOnlyDictionary<int, TmAccum> accums) =>
        throw new NotImplementedException();

    public Task UpdateTagPropertiesAndClassData(TmTag tag, PreferApi prefer = PreferApi.Default) =>
        throw new NotImplementedException();

    public Task UpdateStatusesFromRetro(IReadOnlyList<TmStatus> statuses, DateTime? time) =>
        throw new NotImplementedException();

    public Task UpdateAnalogsFromRetro(IReadOnlyList<TmAnalog> analogs, DateTime? time, int retroNum) =>
        throw new NotImplementedException();

    public Task UpdateAccumsFromRetro(IReadOnlyList<TmAccum> accums, DateTime? time) =>
        throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmStatus>?> LookupStatuses(TmStatusFilter filter) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAnalog>?> LookupAnalogs(TmAnalogFilter filter) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmStatusClass>> GetStatusesClasses() => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAnalogClass>> GetAnalogsClasses(PreferApi prefer = PreferApi.Default) =>
        throw new NotImplementedException();

    public Task<IEnumerable<TmTagWithBlockedEvents>> GetTagsWithBlockedEvents() => throw new NotImplementedException();

    public Task<string> GetChannelName(int channelId) => throw new NotImplementedException();

    public Task<string> GetRtuName(int channelId, int rtuId) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmChannel>> GetTmTreeChannels() => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmRtu>?> GetTmTreeRtus(int channelId) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmStatus>> GetTmTreeStatuses(int channelId, int rtuId) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAnalog>> GetTmTreeAnalogs(int channelId, int rtuId) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAccum>> GetTmTreeAccums(int channelId, int rtuId) => throw new NotImplementedException();
}
