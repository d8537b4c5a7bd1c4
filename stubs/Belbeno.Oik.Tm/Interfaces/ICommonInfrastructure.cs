// Replacement of the outside TM client library: infrastructure, server-service and SQL-connection interfaces.
using System.Data.Common;

namespace Belbeno.Oik.Tm.Interfaces;

/// <summary>One TM/RB connection pair with its data API and SQL access.</summary>
public interface ICommonInfrastructure
{
    IOikDataApi OikDataApi { get; }
    ITmsApi TmsApi { get; }
    int TmCid { get; }
    int RbCid { get; }
    ICommonServerService ServerService { get; }
    ICommonOikSqlConnection CreateOikSqlConnection();
    void TerminateTm();
}

public interface ICommonServerService
{
    void NotifyOfAccessProblem();
}

/// <summary>A PostgreSQL connection; <see cref="DbConnection"/> is the Npgsql connection itself.</summary>
public interface ICommonOikSqlConnection : IDisposable, IAsyncDisposable
{
    DbConnection DbConnection { get; }
    Task OpenAsync(CancellationToken ct = default);
}
