// Replacement of the outside TM client library: a PostgreSQL connection (Npgsql) to the OIK database.
using System.Data.Common;
using Belbeno.Oik.Tm.Interfaces;
using Npgsql;

namespace Belbeno.Oik.Tm.Helpers;

public sealed class CommonOikSqlConnection : ICommonOikSqlConnection
{
    private readonly NpgsqlConnection _connection;

    public CommonOikSqlConnection(string connectionString)
    {
        _connection = new NpgsqlConnection(connectionString);
    }

    /// <summary>The NpgsqlConnection itself, so Dapper sees the Npgsql type (arrays go as one parameter).</summary>
    public DbConnection DbConnection => _connection;

    public Task OpenAsync(CancellationToken ct = default) => _connection.OpenAsync(ct);

    public void Dispose() => _connection.Dispose();

    public ValueTask DisposeAsync() => _connection.DisposeAsync();
}
