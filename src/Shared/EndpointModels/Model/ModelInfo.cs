namespace Belbeno.Oik.Web.Shared.EndpointModels.Model;

public class ModelInfoRequest : EndpointRequest
{
    /// <summary>Comma-separated equipment ids (GUIDs).</summary>
    public string Ids { get; set; } = string.Empty;
}

/// <summary>One entry per requested id, in request order; unknown ids give a null name.</summary>
public class ModelInfoResponse : EndpointResponse
{
    public List<Dto> Info { get; set; } = [];

    public class Dto
    {
        public string? Name { get; set; }
    }
}

public class ModelInfoData : EndpointData<ModelInfoRequest, ModelInfoResponse>
{
    public ModelInfoData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/model/info";
    }
}
