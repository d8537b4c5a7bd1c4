/*
 * Describes POST api/commands/set-analog-backdate-manually, which sends one analog address with a
 * value and a time.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class SetAnalogBackdateManuallyRequest : EndpointRequest
{
    public string Analog { get; set; } = string.Empty;

    /// <summary>
    /// The value and the time are both nullable, so a request can arrive without either one.
    /// </summary>
    public float? Value { get; set; }

    public DateTime? Time { get; set; }
}

public class SetAnalogBackdateManuallyData : EndpointWithoutResponseData<SetAnalogBackdateManuallyRequest>
{
    public SetAnalogBackdateManuallyData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/set-analog-backdate-manually";
    }
}
