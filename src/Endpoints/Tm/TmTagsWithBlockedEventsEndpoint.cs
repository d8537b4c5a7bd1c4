/*
 * Lists every tag whose events are blocked, as reported by the data API. It takes no request
 * parameters and does not use the user's connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;


namespace Belbeno.Oik.Web.Endpoints.Tm;


public class TmTagsWithBlockedEventsEndpoint : OikEndpointWithoutRequest<TmTagsWithBlockedEventsResponse>
{
    private readonly IUserInfrastructure _infr;

    public TmTagsWithBlockedEventsEndpoint(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public override void Configure()
    {
        Configure(new TmTagsWithBlockedEventsData());
    }

    public override async Task HandleAsync(CancellationToken ct)
    {
        var result = await _infr.OikDataApi.GetTagsWithBlockedEvents();
        // One DTO is built per returned tag, carrying the tag address as its ToString text
        // together with its block time and name.
        Response.Tags.AddRange(result.Select(x => new TmTagsWithBlockedEventsResponse.Dto()
        {
            TmAddrString = x.TmAddr.ToString(),
            EventBlockTime = x.EventBlockTime,
            Name = x.Name
        }));
    }
}
