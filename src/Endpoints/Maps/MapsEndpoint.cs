/*
 * Lists every row of oik_map, sorted by mapid, as map DTOs appended to the response's Maps list,
 * using one connection opened and disposed per request.
 */
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Maps;

namespace Belbeno.Oik.Web.Endpoints.Maps;

public class MapsEndpoint : OikEndpointWithoutRequest<MapsResponse>
{
    private readonly IUserInfrastructure _infr;

    public MapsEndpoint(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public override void Configure()
    {
        Configure(new MapsData());
    }

    public override async Task HandleAsync(CancellationToken ct)
    {
        using ICommonOikSqlConnection sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync(ct);

        var queryString = @"SELECT mapid, sourceid,  zoommin, zoommax, zoom, centerlatitude, centerlongitude
                        FROM oik_map
                        ORDER BY mapid";

        // An empty table yields an empty sequence, so the response then carries no maps rather
        // than an error.
        var mapDtos = await sql.DbConnection.QueryAsync<MapsResponse.Dto>(queryString);

        Response.Maps.AddRange(mapDtos);
    }
}
