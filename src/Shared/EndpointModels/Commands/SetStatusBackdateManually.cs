/*
 * Describes POST api/commands/set-status-backdate-manually, which sends one status address with an
 * integer value and a time.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class SetStatusBackdateManuallyRequest : EndpointRequest
{
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// The value and the time are both nullable, so a request can arrive without either one.
    /// </summary>
    public int? Value { get; set; }

    public DateTime? Time { get; set; }
}

public class SetStatusBackdateManuallyData : EndpointWithoutResponseData<SetStatusBackdateManuallyRequest>
{
    public SetStatusBackdateManuallyData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/set-status-backdate-manually";
    }
}
