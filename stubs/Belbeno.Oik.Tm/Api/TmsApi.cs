// Replacement of the outside TM client library: TM server API of one infrastructure.
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Api;

public class TmsApi : ITmsApi
{
    private CommonInfrastructure? _infr;

    /// <summary>Binds this API to the infrastructure whose cids it uses (done by its constructor).</summary>
    internal void Attach(CommonInfrastructure infr) => _infr = infr;

    internal CommonInfrastructure Infrastructure =>
        _infr ?? throw new InvalidOperationException("TmsApi is not attached to an infrastructure.");

    public Task<TmServerInfo> GetServerInfo() => throw new NotImplementedException();
}
