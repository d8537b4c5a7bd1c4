/*
 * Checks whether the OIK PostgreSQL database can serve a requested action, either on a connection
 * it opens and disposes itself or on one the caller supplies.
 */
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;

namespace Belbeno.Oik.Web.Services;

public class DbService : IDbService
{
    private readonly IUserInfrastructure _infr;

    public DbService(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public async Task<DbValidationResult> Validate(DbValidationAction action)
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();
        return await Validate(action, sql);
    }

    public async Task<DbValidationResult> Validate(DbValidationAction action, ICommonOikSqlConnection sql)
    {
        // Only the Write flag triggers a check, so a read-only request returns Ok without touching
        // the connection.
        if ((action & DbValidationAction.Write) == 0) return DbValidationResult.Ok;
        try
        {
            // pg_is_in_recovery() is true on a PostgreSQL standby, which rejects writes.
            var isReadOnly = await sql.DbConnection.QueryFirstOrDefaultAsync<bool>("SELECT pg_is_in_recovery()");
            if (isReadOnly) return DbValidationResult.ReadOnly;
            return DbValidationResult.Ok;
        }
        catch (Exception)
        {
            // Any failure in the query is reported as NoConnection instead of being thrown.
            return DbValidationResult.NoConnection;
        }
    }
}
