// Replacement of the outside TM client library: data API of one infrastructure (construction, plumbing, server).
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Dapper;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// Data calls of one connection, done as SQL on the stand-in's tables through the attached infrastructure.
/// Split by area: Tags, NamedSets, Events, Commands, Mqtt.
/// </summary>
public partial class OikDataApi : IOikDataApi
{
    private readonly ITmsApi _tms;
    private readonly IOikSqlApi _sql;
    private readonly ICommonServerService _server;
    private CommonInfrastructure? _infr;

    public OikDataApi(ITmsApi tms, IOikSqlApi sql, ICommonServerService server)
    {
        _tms = tms;
        _sql = sql;
        _server = server;
    }

    /// <summary>Binds this API to the infrastructure whose cids, user and SQL access it uses (done by its constructor).</summary>
    internal void Attach(CommonInfrastructure infr) => _infr = infr;

    internal CommonInfrastructure Infrastructure =>
        _infr ?? throw new InvalidOperationException("OikDataApi is not attached to an infrastructure.");

    /// <summary>An open SQL connection of the attached infrastructure; the caller disposes it.</summary>
    internal async Task<ICommonOikSqlConnection> OpenSqlAsync(CancellationToken ct = default)
    {
        var sql = Infrastructure.CreateOikSqlConnection();
        try
        {
            await sql.OpenAsync(ct);
            return sql;
        }
        catch
        {
            await sql.DisposeAsync();
            throw;
        }
    }

    /// <summary>The TM server the connection reached: the stand-in's host is this machine; empty when not connected.</summary>
    public Task<(string host, string server)> GetCurrentServerName()
    {
        var server = Tms.GetTmServerFeatures(Infrastructure.TmCid).ServerName;
        return Task.FromResult(server.IsNullOrEmpty() ? (string.Empty, string.Empty) : (Environment.MachineName, server));
    }

    /// <summary>The stand-in server's clock: the database's local time.</summary>
    public async Task<DateTime> GetSystemTime()
    {
        await using var sql = await OpenSqlAsync();
        return await sql.DbConnection.ExecuteScalarAsync<DateTime>("SELECT localtimestamp");
    }
}
