/*
 * Describes POST api/commands/remove-alerts, the batch form of remove-alert, which takes a list of
 * string alert ids.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class RemoveAlertsRequest : EndpointRequest
{
    public List<string> Ids { get; set; } = [];
}

public class RemoveAlertsData : EndpointWithoutResponseData<RemoveAlertsRequest>
{
    public RemoveAlertsData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/remove-alerts";
    }
}
