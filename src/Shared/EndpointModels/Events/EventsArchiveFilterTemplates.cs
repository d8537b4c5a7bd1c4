/*
 * Describes GET api/events/archive-filter-templates. It takes no request and lists saved filter
 * templates, each with a Guid, a name, a lock flag, optional XML and JSON content, an owner id and
 * a sort index.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Events;

public class EventsArchiveFilterTemplatesResponse : EndpointResponse
{
    public List<Dto> Templates { get; set; } = [];

    public class Dto
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool Locked { get; set; }

        /// <summary>
        /// Mirrors Locked and has no setter, so it always agrees with Locked.
        /// </summary>
        public bool IsLocked => Locked;

        public string? XmlContent { get; set; }

        public int OwnerId { get; set; }

        public int OrderIx { get; set; }

        public string? Json1 { get; set; }
    }
}

public class EventsArchiveFilterTemplatesData : EndpointWithoutRequestData<EventsArchiveFilterTemplatesResponse>
{
    public EventsArchiveFilterTemplatesData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/events/archive-filter-templates";
    }
}
