// Replacement of the outside TM client library: TM server API of one infrastructure.
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Dapper;

namespace Belbeno.Oik.Tm.Api;

public class TmsApi : ITmsApi
{
    private CommonInfrastructure? _infr;

    /// <summary>Binds this API to the infrastructure whose cids it uses (done by its constructor).</summary>
    internal void Attach(CommonInfrastructure infr) => _infr = infr;

    internal CommonInfrastructure Infrastructure =>
        _infr ?? throw new InvalidOperationException("TmsApi is not attached to an infrastructure.");

    /// <summary>Name and description of the TM server the connection reached, from tms_server.</summary>
    public async Task<TmServerInfo> GetServerInfo()
    {
        var name = Tms.GetTmServerFeatures(Infrastructure.TmCid).ServerName;
        await using var sql = Infrastructure.CreateOikSqlConnection();
        await sql.OpenAsync();
        return await sql.DbConnection.QueryFirstOrDefaultAsync<TmServerInfo>(
            "SELECT name, description FROM tms_server WHERE name = @name", new { name }) ?? new TmServerInfo { Name = name };
    }
}
