/*
 * Describes the GET endpoint api/tm/tag-list, which sends a list Id and returns that list's name
 * along with its statuses, analogs and accums as the shared TmDtos records.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmTagListRequest : EndpointRequest
{
    public int Id { get; set; }
}

public class TmTagListResponse : EndpointResponse
{
    public string Name { get; set; } = string.Empty;

    public List<TmStatusDto> Statuses { get; set; } = [];

    public List<TmAnalogDto> Analogs { get; set; } = [];

    public List<TmAccumDto> Accums { get; set; } = [];
}

public class TmTagListData : EndpointData<TmTagListRequest, TmTagListResponse>
{
    public TmTagListData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/tag-list";
    }
}
