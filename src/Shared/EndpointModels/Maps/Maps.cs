/*
 * Describes GET api/maps. It takes no request and lists every map with the same fields that
 * MapResponse returns for a single map.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Maps;

public class MapsResponse : EndpointResponse
{
    public List<Dto> Maps { get; set; } = [];

    public class Dto
    {
        public int MapId { get; set; }

        public int SourceId { get; set; }

        public int ZoomMin { get; set; }

        public int ZoomMax { get; set; }

        public int Zoom { get; set; }

        public double CenterLatitude { get; set; }

        public double CenterLongitude { get; set; }
    }
}

public class MapsData : EndpointWithoutRequestData<MapsResponse>
{
    public MapsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/maps";
    }
}
