/*
 * Describes GET api/events/latest, which returns the latest events as shared event DTOs, as many
 * as Quantity asks for.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Events;

public class EventsLatestRequest : EndpointRequest
{
    /// <summary>How many of the latest events, 1..9999.</summary>
    public int? Quantity { get; set; }
}

public class EventsLatestResponse : EndpointResponse
{
    public List<SharedEventDto> Events { get; set; } = [];
}

public class EventsLatestData : EndpointData<EventsLatestRequest, EventsLatestResponse>
{
    public EventsLatestData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/events/latest";
    }
}
