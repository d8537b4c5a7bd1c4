/*
 * Describes GET api/model/topology-trace. It traces from the equipment with a given Guid using an
 * MqttTopologyTraceType, and returns one or more traces.
 */
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Model;

public class ModelTopologyTraceRequest : EndpointRequest
{
    public Guid Id { get; set; }

    public MqttTopologyTraceType TraceType { get; set; }
}

public class ModelTopologyTraceResponse : EndpointResponse
{
    public List<ModelTopologyTraceDto> Traces { get; set; } = [];
}

public class ModelTopologyTraceDto
{
    /// <summary>
    /// Each trace is a list of equipment Guids, which starts empty rather than null.
    /// </summary>
    public List<Guid> EquipmentIds { get; set; } = [];
}

public class ModelTopologyTraceData : EndpointData<ModelTopologyTraceRequest, ModelTopologyTraceResponse>
{
    public ModelTopologyTraceData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/model/topology-trace";
    }
}
