/*
 * Describes GET api/documents/svg-content, which returns an SVG document's bytes by Guid.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class SvgContentRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class SvgContentData : EndpointWithBytesResponseData<SvgContentRequest>
{
    public SvgContentData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/svg-content";
        ContentType = "image/svg+xml";
    }
}
