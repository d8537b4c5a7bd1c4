/*
 * Describes the GET endpoint api/tm/tag-lists, which takes no request and returns the tag lists,
 * each with an Id, a Name and an IsPublic flag.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmTagListsResponse : EndpointResponse
{
    public List<Dto> Lists { get; set; } = [];

    public class Dto
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool IsPublic { get; set; }
    }
}

public class TmTagListsData : EndpointWithoutRequestData<TmTagListsResponse>
{
    public TmTagListsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/tag-lists";
    }
}
