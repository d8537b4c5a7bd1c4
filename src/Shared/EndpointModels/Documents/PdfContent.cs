/*
 * Describes GET api/documents/pdf-content, which returns the bytes of a PDF document by its Guid.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class PdfContentRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class PdfContentData : EndpointWithBytesResponseData<PdfContentRequest>
{
    public PdfContentData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/pdf-content";
        ContentType = "application/pdf";
    }
}
