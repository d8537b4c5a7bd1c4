/*
 * Describes the GET endpoint api/tm-tree/tm-accums, which sends a ChannelId and RtuId and returns
 * the ChannelName, the RtuName and the accums under them, using the TmTree accum record.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmAccumsRequest : EndpointRequest
{
    public int ChannelId { get; set; }

    public int RtuId { get; set; }
}

public class TmAccumsResponse : EndpointResponse
{
    public string ChannelName { get; set; } = string.Empty;

    public string RtuName { get; set; } = string.Empty;

    public List<TmAccumDto> Accums { get; set; } = [];
}

public class TmAccumsData : EndpointData<TmAccumsRequest, TmAccumsResponse>
{
    public TmAccumsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm-tree/tm-accums";
    }
}
