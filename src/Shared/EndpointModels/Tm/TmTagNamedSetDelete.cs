/*
 * Describes the POST endpoint api/tm/tag-named-set-delete, which identifies a set by Name and
 * TmTagType and expects no response model.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmTagNamedSetDeleteRequest : EndpointRequest
{
    public string Name { get; set; } = string.Empty;

    public TmTagType TmType { get; set; }
}

public class TmTagNamedSetDeleteData : EndpointWithoutResponseData<TmTagNamedSetDeleteRequest>
{
    public TmTagNamedSetDeleteData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/tm/tag-named-set-delete";
    }
}
