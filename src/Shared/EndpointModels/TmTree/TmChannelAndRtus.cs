/*
 * Describes the GET endpoint api/tm-tree/tm-channel-and-rtus, which takes no request and returns
 * channels and Rtus as two flat lists, linked through TmRtuDto.ChannelId.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmChannelsAndRtusResponse : EndpointResponse
{
    public List<TmChannelDto> Channels { get; set; } = [];

    public List<TmRtuDto> Rtus { get; set; } = [];
}

public class TmChannelsAndRtusData : EndpointWithoutRequestData<TmChannelsAndRtusResponse>
{
    public TmChannelsAndRtusData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm-tree/tm-channel-and-rtus";
    }
}
