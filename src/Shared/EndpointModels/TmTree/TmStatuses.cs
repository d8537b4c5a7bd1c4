/*
 * Describes the GET endpoint api/tm-tree/tm-statuses, which sends a ChannelId and RtuId and
 * returns the ChannelName, the RtuName and the statuses under them, using the TmTree status
 * record.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmStatusesRequest : EndpointRequest
{
    public int ChannelId { get; set; }

    public int RtuId { get; set; }
}

public class TmStatusesResponse : EndpointResponse
{
    public string ChannelName { get; set; } = string.Empty;

    public string RtuName { get; set; } = string.Empty;

    public List<TmStatusDto> Statuses { get; set; } = [];
}

public class TmStatusesData : EndpointData<TmStatusesRequest, TmStatusesResponse>
{
    public TmStatusesData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm-tree/tm-statuses";
    }
}
