/*
 * Returns every row of oik_me_libitem as id/value pairs for the client, with no filter. A fresh
 * connection is opened, queried once and disposed when the handler returns.
 */
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    public class CimSchemeCustomElementsEndpoint : OikEndpointWithoutRequest<CimSchemeCustomElementsResponse>
    {
        private readonly IUserInfrastructure _infr;

        public CimSchemeCustomElementsEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new CimSchemeCustomElementsData());
        }

        public override async Task HandleAsync(CancellationToken ct)
        {
            // Dapper matches columns to Dto members by name, so the id and value aliases decide
            // which members get filled; renaming a column without its alias leaves that member at
            // its default.
            const string SQL = @"SELECT id, json1 AS value
                                FROM oik_me_libitem";
            using var sql = _infr.CreateOikSqlConnection();

            await sql.OpenAsync(ct);
            IEnumerable<CimSchemeCustomElementsResponse.Dto> result =
                await sql.DbConnection.QueryAsync<CimSchemeCustomElementsResponse.Dto>(SQL);

            // Rows are appended to the response's own list instead of replacing it.
            Response.CustomElements.AddRange(result);
        }
    }
}
