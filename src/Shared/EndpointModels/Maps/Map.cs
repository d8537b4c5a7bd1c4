/*
 * Describes GET api/maps/map, which returns one map's source, zoom limits, zoom and centre
 * coordinates by integer id.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Maps;

public class MapRequest : EndpointRequest
{
    /// <summary>
    /// An integer id, unlike the Guid ids that the document endpoints use.
    /// </summary>
    public int Id { get; set; }
}

public class MapResponse : EndpointResponse
{
    public int MapId { get; set; }

    public int SourceId { get; set; }

    public int ZoomMin { get; set; }

    public int ZoomMax { get; set; }

    public int Zoom { get; set; }

    public double CenterLatitude { get; set; }

    public double CenterLongitude { get; set; }
}

public class MapData : EndpointData<MapRequest, MapResponse>
{
    public MapData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/maps/map";
    }
}
