/*
 * Describes the POST endpoint api/tm/tag-named-set-create, which sends a set name, a tag type and
 * the set's addresses, and expects no response model.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmTagNamedSetCreateRequest : EndpointRequest
{
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The delete request identifies a set by this same pair of Name and TmType.
    /// </summary>
    public TmTagType TmType { get; set; }

    /// <summary>Comma-separated addresses "ch:rtu:point" of tags of TmType.</summary>
    public string TmTags { get; set; } = string.Empty;
}

public class TmTagNamedSetCreateData : EndpointWithoutResponseData<TmTagNamedSetCreateRequest>
{
    public TmTagNamedSetCreateData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/tm/tag-named-set-create";
    }
}
