using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Events
{
    /// <summary>
    /// Returns the latest Quantity events, counted back from the current event index.
    /// </summary>
    public class EventsLatestEndpoint : OikEndpoint<EventsLatestRequest, EventsLatestResponse>
    {
        private readonly IUserInfrastructure _infr;

        public EventsLatestEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new EventsLatestData());
        }

        public override async Task HandleAsync(EventsLatestRequest request, CancellationToken ct)
        {
            TmEventElix elix = await _infr.OikDataApi.GetCurrentEventsElix();

            // The start index is M minus Quantity with the same R, and 0 if M is smaller than
            // Quantity. E.g. M = 5000, Quantity = 100 starts reading at 4900.
            var (events, _) = await _infr.OikDataApi.GetCurrentEvents(
                new TmEventElix(elix.R, elix.M - Math.Min(elix.M, (ulong)request.Quantity!.Value)));

            Response.Events.AddRange(events.Adapt<List<SharedEventDto>>());
        }

        public class RequestValidator : Validator<EventsLatestRequest>
        {
            public RequestValidator()
            {
                // The Value access in HandleAsync relies on Quantity being present and above zero.
                RuleFor(q => q.Quantity)
                    .NotNull()
                    .InclusiveBetween(1, 9999);
            }
        }
    }
}
