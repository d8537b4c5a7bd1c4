/*
 * Describes GET api/documents/scheme-info. For a document Guid it returns the scheme's integer id,
 * optional group, name and model flag, plus an optional default position and scale.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class SchemeInfoRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class SchemeInfoResponse : EndpointResponse
{
    public int SchemeId { get; set; }

    public int? GroupId { get; set; }

    public string Name { get; set; } = string.Empty;

    public bool IsInModel { get; set; }

    /// <summary>
    /// The default X, Y and scale are nullable, so a scheme may have no stored view.
    /// </summary>
    public float? DefaultX { get; set; }

    public float? DefaultY { get; set; }

    public float? DefaultScale { get; set; }
}

public class SchemeInfoData : EndpointData<SchemeInfoRequest, SchemeInfoResponse>
{
    public SchemeInfoData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/scheme-info";
    }
}
