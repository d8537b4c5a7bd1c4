/*
 * Returns the status classes from the data API, mapped one to one onto response DTOs with Mapster.
 * The endpoint takes no request and does nothing beyond that mapping.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

/// <summary>Возвращает список типов телеизмерений состояния</summary>
public class TmStatusClassesEndpoint : OikEndpointWithoutRequest<TmStatusClassesResponse>
{
    private readonly IUserInfrastructure _infr;

    public TmStatusClassesEndpoint(IUserInfrastructure infr) =>
        _infr = infr;

    public override void Configure()
    {
        Configure(new TmStatusClassesData());
    }

    public override async Task HandleAsync(CancellationToken ct)
    {
        var response = await _infr.OikDataApi.GetStatusesClasses();
        Response.Classes.AddRange(response.Adapt<List<TmStatusClassesResponse.Dto>>());
    }
}
