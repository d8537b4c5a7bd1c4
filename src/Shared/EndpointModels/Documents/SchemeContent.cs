/*
 * Describes GET api/documents/scheme-content, which returns a scheme's bytes by Guid, labelled
 * application/json.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class SchemeContentRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class SchemeContentData : EndpointWithBytesResponseData<SchemeContentRequest>
{
    public SchemeContentData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/scheme-content";
        ContentType = "application/json";
    }
}
