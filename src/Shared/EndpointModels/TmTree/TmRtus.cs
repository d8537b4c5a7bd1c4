/*
 * Describes the GET endpoint api/tm-tree/tm-rtus, which sends a ChannelId and returns that
 * channel's name together with its Rtus as TmRtuDto records.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmRtusRequest : EndpointRequest
{
    public int ChannelId { get; set; }
}

public class TmRtusResponse : EndpointResponse
{
    public string ChannelName { get; set; } = string.Empty;

    public List<TmRtuDto> Rtus { get; set; } = [];
}

public class TmRtusData : EndpointData<TmRtusRequest, TmRtusResponse>
{
    public TmRtusData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm-tree/tm-rtus";
    }
}
