/*
 * Summarises alerts per importance level with one grouped SQL query, run through Dapper on a
 * connection from the user's infrastructure, and appends the rows to the response.
 */
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Alerts;
using Belbeno.Oik.Web.Shared.Models;
using System.Collections.Frozen;
using System.Linq.Expressions;

namespace Belbeno.Oik.Web.Endpoints.Alerts
{
    public class AlertsDigestEndpoint : OikEndpointWithoutRequest<AlertsDigestResponse>
    {
        private readonly IUserInfrastructure _infr;

        public AlertsDigestEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new AlertsDigestData());
        }

        public override async Task HandleAsync(CancellationToken ct)
        {
            using(ICommonOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync(ct);

                // Only rows with tma above zero count, and bool_or is true if any row in the group
                // matches. A level holding one active acknowledged alert and one inactive
                // unacknowledged alert yields isActive true and isActiveUnacked false.
                const string digestQueryString = @"SELECT importance, bool_or(active) AS isActive, bool_or(unack AND active) AS isActiveUnacked
                        FROM oik_alerts
                        WHERE tma > 0
                        GROUP BY importance
                        ORDER BY importance";

                // Dapper maps the result columns to Dto members by name.
                var digest = await sql.DbConnection.QueryAsync<AlertsDigestResponse.Dto>(digestQueryString);

                Response.Alerts.AddRange(digest.ToList());
            }
        }

    }
}
