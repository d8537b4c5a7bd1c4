/*
 * Describes POST api/commands/switch-status-manually. It sends one status address and an
 * AlsoBlockManually flag that defaults to false.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class SwitchStatusManuallyRequest : EndpointRequest
{
    public string Status { get; set; } = string.Empty;

    public bool AlsoBlockManually { get; set; }
}

public class SwitchStatusManuallyData : EndpointWithoutResponseData<SwitchStatusManuallyRequest>
{
    public SwitchStatusManuallyData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/switch-status-manually";
    }
}
