/*
 * Describes the GET endpoint api/tm/tags-with-blocked-events, which takes no request and lists
 * tags by address string and name, each with the time its events were blocked.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmTagsWithBlockedEventsResponse : EndpointResponse
{
    public List<Dto> Tags { get; set; } = [];

    public class Dto
    {
        public string TmAddrString { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so an entry may lack a block time.
        /// </summary>
        public DateTime? EventBlockTime { get; set; }

        public string Name { get; set; } = string.Empty;
    }
}

public class TmTagsWithBlockedEventsData : EndpointWithoutRequestData<TmTagsWithBlockedEventsResponse>
{
    public TmTagsWithBlockedEventsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/tags-with-blocked-events";
    }
}
