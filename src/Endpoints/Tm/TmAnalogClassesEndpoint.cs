/*
 * Returns the analog classes fetched through OikDataApi, preferring the in-process source, mapped
 * with Mapster into the response's class list.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

public class TmAnalogClassesEndpoint(IUserInfrastructure infr) : OikEndpointWithoutRequest<TmAnalogClassesResponse>
{
    public override void Configure()
    {
        Configure(new TmAnalogClassesData());
    }

    public override async Task HandleAsync(CancellationToken ct)
    {
        var result = await infr.OikDataApi.GetAnalogsClasses(PreferApi.InProcessFirst);
        // Appends the mapped DTOs to the existing Classes list of Response instead of assigning a
        // new list.
        Response.Classes.AddRange(result.Adapt<List<TmAnalogClassesResponse.Dto>>());
    }
}
