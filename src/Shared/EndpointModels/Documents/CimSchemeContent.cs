/*
 * Describes GET api/documents/cim-scheme-content, which returns the raw bytes of the document with
 * a given Guid, labelled text/plain.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class CimSchemeContentRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class CimSchemeContentData : EndpointWithBytesResponseData<CimSchemeContentRequest>
{
    public CimSchemeContentData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/cim-scheme-content";
        ContentType = "text/plain";
    }
}
