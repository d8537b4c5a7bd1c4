/*
 * Describes the GET endpoint api/tm-tree/tm-channels, which takes no request and returns channels
 * as ChannelId and Name pairs.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmChannelsResponse : EndpointResponse
{
    public List<TmChannelDto> Channels { get; set; } = [];
}

public class TmChannelsData : EndpointWithoutRequestData<TmChannelsResponse>
{
    public TmChannelsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm-tree/tm-channels";
    }
}
