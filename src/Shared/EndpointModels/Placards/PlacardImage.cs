/*
 * Describes GET api/placards/placard-image, which returns the PNG image for a placard type id as
 * bytes.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Placards;

public class PlacardImageRequest : EndpointRequest
{
    /// <summary>Placard type id.</summary>
    public int Id { get; set; }
}

public class PlacardImageData : EndpointWithBytesResponseData<PlacardImageRequest>
{
    public PlacardImageData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/placards/placard-image";
        ContentType = "image/png";
    }
}
