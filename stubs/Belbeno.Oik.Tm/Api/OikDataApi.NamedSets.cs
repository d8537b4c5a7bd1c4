// Replacement of the outside TM client library: data API, named tag sets of the connection's TM cid.
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Api;

// The sets live in the Tms store of the TM cid; their values are the current rows of the tag tables.
public partial class OikDataApi
{
    public Task CreateTmTagNamedSet(string name, TmType type, IEnumerable<TmTag> tags)
    {
        Tms.SetTmTagNamedSet(Infrastructure.TmCid, type, name, tags.Select(t => t.TmAddr));
        return Task.CompletedTask;
    }

    public Task DeleteTmTagNamedSet(string name, TmType type)
    {
        Tms.DeleteTmTagNamedSet(Infrastructure.TmCid, type, name);
        return Task.CompletedTask;
    }

    public async Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetAllValues(string name) =>
        (await FetchNamedSet(name, TmType.Status, false)).Select(ToStatusRecord).ToList();

    public async Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetUpdatedValues(string name) =>
        (await FetchNamedSet(name, TmType.Status, true)).Select(ToStatusRecord).ToList();

    public async Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetAllValues(string name) =>
        (await FetchNamedSet(name, TmType.Analog, false)).Select(ToAnalogRecord).ToList();

    public async Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetUpdatedValues(string name) =>
        (await FetchNamedSet(name, TmType.Analog, true)).Select(ToAnalogRecord).ToList();

    public async Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetAllValues(string name) =>
        (await FetchNamedSet(name, TmType.Accum, false)).Select(ToAccumRecord).ToList();

    public async Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetUpdatedValues(string name) =>
        (await FetchNamedSet(name, TmType.Accum, true)).Select(ToAccumRecord).ToList();

    /// <summary>
    /// Current values of the set's tags (none for an unknown set); with <paramref name="changedOnly"/> only those whose
    /// value, flags or change time differ from what the set's last fetch gave.
    /// </summary>
    private async Task<List<TmTag>> FetchNamedSet(string name, TmType type, bool changedOnly)
    {
        var set = Tms.GetTmTagNamedSet(Infrastructure.TmCid, type, name);
        if (set == null)
            return [];
        List<TmTag> tags = [.. set.Addrs.Select(NewTag)];
        await Update(tags, true);
        var result = new List<TmTag>();
        lock (set.Sent)
        {
            foreach (var tag in tags)
            {
                var now = (ValueOf(tag), tag.Flags, tag.ChangeTime);
                if (!changedOnly || !set.Sent.TryGetValue(tag.TmAddr.ToTma(), out var last) || last != now)
                    result.Add(tag);
                set.Sent[tag.TmAddr.ToTma()] = now;
            }
        }
        return result;
    }

    private static float ValueOf(TmTag t) => t switch
    {
        TmStatus s => s.Status,
        TmAnalog a => a.Value,
        _ => ((TmAccum)t).Value,
    };

    private static TmStatusRecord ToStatusRecord(TmTag t) =>
        new() { TmAddr = t.TmAddr, Status = ((TmStatus)t).Status, Flags = t.Flags, ChangeTime = t.ChangeTime };

    private static TmAnalogRecord ToAnalogRecord(TmTag t) =>
        new() { TmAddr = t.TmAddr, Value = ((TmAnalog)t).Value, Flags = t.Flags, ChangeTime = t.ChangeTime };

    private static TmAccumRecord ToAccumRecord(TmTag t) =>
        new() { TmAddr = t.TmAddr, Value = ((TmAccum)t).Value, Flags = t.Flags, ChangeTime = t.ChangeTime };
}
