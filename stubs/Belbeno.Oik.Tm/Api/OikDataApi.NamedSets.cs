// Replacement of the outside TM client library: data API, named tag sets of the connection's TM cid.
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Api;

public partial class OikDataApi
{
    public Task CreateTmTagNamedSet(string name, TmType type, IEnumerable<TmTag> tags) => throw new NotImplementedException();

    public Task DeleteTmTagNamedSet(string name, TmType type) => throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetAllValues(string name) =>
        throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetUpdatedValues(string name) =>
        throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetAllValues(string name) =>
        throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetUpdatedValues(string name) =>
        throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetAllValues(string name) =>
        throw new NotImplementedException();

    public Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetUpdatedValues(string name) =>
        throw new NotImplementedException();
}
