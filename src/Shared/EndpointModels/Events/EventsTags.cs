/*
 * Describes GET api/events/tags. It takes no request and lists event tags, each with a Guid, a
 * name and an integer sort index.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Events;

public class EventsTagsResponse : EndpointResponse
{
    public List<Dto> Tags { get; set; } = [];

    public class Dto
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public int OrderIx { get; set; }
    }
}

public class EventsTagsData : EndpointWithoutRequestData<EventsTagsResponse>
{
    public EventsTagsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/events/tags";
    }
}
