/*
 * Describes GET api/documents/document-calc-script, which returns a document's script text and
 * enabled flag by Guid. It requires AllowScripts, which is checked by the policy Program registers
 * under that permission's number.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class DocumentCalcScriptRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class DocumentCalcScriptResponse : EndpointResponse
{
    public string Script { get; set; } = string.Empty;

    public bool IsEnabled { get; set; }
}

public class DocumentCalcScriptData : EndpointData<DocumentCalcScriptRequest, DocumentCalcScriptResponse>
{
    public DocumentCalcScriptData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/document-calc-script";
        RequiredPermission = (ulong)UserPermissions.AllowScripts;
    }
}
