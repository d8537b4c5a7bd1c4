/*
 * Describes GET api/model/topology-terminals-status, which returns a list of integer statuses for
 * the equipment with a given Guid.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Model;

public class ModelTopologyTerminalsStatusRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class ModelTopologyTerminalsStatusResponse : EndpointResponse
{
    /// <summary>
    /// Plain ints; this model does not define what each number means.
    /// </summary>
    public List<int> Statuses { get; set; } = [];
}

public class ModelTopologyTerminalsStatusData : EndpointData<ModelTopologyTerminalsStatusRequest, ModelTopologyTerminalsStatusResponse>
{
    public ModelTopologyTerminalsStatusData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/model/topology-terminals-status";
    }
}
