using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Events;

public class EventsElixResponse : EndpointResponse
{
    public Dto Elix { get; set; } = new();

    /// <summary>Position of the newest event in the TM server's event log.</summary>
    public class Dto : TmEventElixDto;
}

public class EventsElixData : EndpointWithoutRequestData<EventsElixResponse>
{
    public EventsElixData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/events/elix";
    }
}
