/*
 * Describes POST api/commands/set-analog-manually. It sends one analog address, a nullable float
 * value and an AlsoBlockManually flag that defaults to false.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class SetAnalogManuallyRequest : EndpointRequest
{
    public string Analog { get; set; } = string.Empty;

    public float? Value { get; set; }

    public bool AlsoBlockManually { get; set; }
}

public class SetAnalogManuallyData : EndpointWithoutResponseData<SetAnalogManuallyRequest>
{
    public SetAnalogManuallyData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/set-analog-manually";
    }
}
