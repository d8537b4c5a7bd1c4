/*
 * Describes POST api/commands/ack. It sends comma-separated status and analog addresses to
 * acknowledge, and there is no response body.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class AckRequest : EndpointRequest
{
    /// <summary>Comma-separated status addresses "ch:rtu:point".</summary>
    public string Statuses { get; set; } = string.Empty;

    /// <summary>Comma-separated analog addresses "ch:rtu:point".</summary>
    public string Analogs { get; set; } = string.Empty;
}

public class AckData : EndpointWithoutResponseData<AckRequest>
{
    public AckData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/ack";
    }
}
