/*
 * Returns the current event position that the data API reports, mapped by Mapster to the response
 * DTO. No request input is read, and nothing is stored.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Events
{
    public class EventsElixEndpoint : OikEndpointWithoutRequest<EventsElixResponse>
    {
        private readonly IUserInfrastructure _infr;

        public EventsElixEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new EventsElixData());
        }

        public override async Task HandleAsync(CancellationToken ct)
        {
            TmEventElix elix = await _infr.OikDataApi.GetCurrentEventsElix();
            Response.Elix = elix.Adapt<EventsElixResponse.Dto>();
        }
    }
}
