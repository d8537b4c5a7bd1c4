/*
 * Describes the GET endpoint api/tm-tree/tm-analogs, which sends a ChannelId and RtuId and returns
 * the ChannelName, the RtuName and the analogs under them, using the TmTree analog record.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmAnalogsRequest : EndpointRequest
{
    public int ChannelId { get; set; }

    public int RtuId { get; set; }
}

public class TmAnalogsResponse : EndpointResponse
{
    public string ChannelName { get; set; } = string.Empty;

    public string RtuName { get; set; } = string.Empty;

    public List<TmAnalogDto> Analogs { get; set; } = [];
}

public class TmAnalogsData : EndpointData<TmAnalogsRequest, TmAnalogsResponse>
{
    public TmAnalogsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm-tree/tm-analogs";
    }
}
