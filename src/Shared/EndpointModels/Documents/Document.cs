namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class DocumentRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

/// <summary>A document's type, name and owners (UserId, GroupId; both null for a collective document).</summary>
public class DocumentResponse : EndpointResponse
{
    public int DocType { get; set; }

    public string Name { get; set; } = string.Empty;

    public int? UserId { get; set; }

    public int? GroupId { get; set; }
}

public class DocumentData : EndpointData<DocumentRequest, DocumentResponse>
{
    public DocumentData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/document";
    }
}
