/*
 * Describes GET api/documents/document-catalog, which lists every document with its Guid, numeric
 * type, name, optional user and group ids, and tags.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class DocumentCatalogResponse : EndpointResponse
{
    public List<Dto> Documents { get; set; } = [];

    public class Dto
    {
        public Guid Id { get; set; }

        /// <summary>
        /// A plain int; this model does not define what each type number means.
        /// </summary>
        public int DocType { get; set; }

        public string Name { get; set; } = string.Empty;

        public int? UserId { get; set; }

        public int? GroupId { get; set; }

        /// <summary>Null when the document has no tags.</summary>
        public string[]? Tags { get; set; }
    }
}

public class DocumentCatalogData : EndpointWithoutRequestData<DocumentCatalogResponse>
{
    public DocumentCatalogData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/document-catalog";
    }
}
