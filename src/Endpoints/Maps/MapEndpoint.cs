/*
 * Returns one map's zoom limits, default zoom and center coordinates by looking up the request's
 * Id in oik_map over a connection opened for this request, and replies 404 when no row matches.
 */
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Maps;

namespace Belbeno.Oik.Web.Endpoints.Maps;

public class MapEndpoint : OikEndpoint<MapRequest, MapResponse>
{
    private readonly IUserInfrastructure _infr;

    public MapEndpoint(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public override void Configure()
    {
        Configure(new MapData());
    }

    public override async Task HandleAsync(MapRequest request, CancellationToken ct)
    {
        using ICommonOikSqlConnection sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync(ct);

        var queryString = @"SELECT mapid, sourceid,  zoommin, zoommax, zoom, centerlatitude, centerlongitude
                        FROM oik_map
                        WHERE mapid = @Id";
        var queryParams = new
        {
            Id = request.Id
        };

        // Dapper maps the selected columns onto MapResponse by name; when no row matches, the
        // result is null rather than an exception.
        MapResponse? response = await sql.DbConnection.QueryFirstOrDefaultAsync<MapResponse>(queryString, queryParams);
        if (response == null)
        {
            await Send.NotFoundAsync(ct);
            return;
        }

        Response = response;
    }

    public class RequestValidator : Validator<MapRequest>
    {
        public RequestValidator()
        {
            // Rejects a missing or empty Id before HandleAsync runs, so the query is not issued
            // without one.
            RuleFor(q => q.Id)
               .NotNull()
               .NotEmpty();
        }
    }
}
