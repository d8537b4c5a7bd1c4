/*
 * Returns every row of oik_me_style as id/value pairs, with style_key as the id and the xml1 text
 * as the value. It follows the same open, single query and dispose sequence as the custom elements
 * endpoint.
 */
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    public class CimSchemeStylesEndpoint : OikEndpointWithoutRequest<CimSchemeStylesResponse>
    {
        private readonly IUserInfrastructure _infr;

        public CimSchemeStylesEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new CimSchemeStylesData());
        }

        public override async Task HandleAsync(CancellationToken ct)
        {
            // The aliases map style_key and xml1 onto the Dto's id and value members by name,
            // which lets both endpoints share the same id/value shape.
            const string SQL = @"SELECT style_key AS id, xml1 AS value
                                FROM oik_me_style";
            using var sql = _infr.CreateOikSqlConnection();

            await sql.OpenAsync(ct);
            IEnumerable<CimSchemeStylesResponse.Dto> result =
                await sql.DbConnection.QueryAsync<CimSchemeStylesResponse.Dto>(SQL);

            Response.Styles.AddRange(result);
        }
    }
}
